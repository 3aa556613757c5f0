/*
 * Wrappers for edit and control requests. Each pairs a numeric OperationType with the record it
 * acts on in Data.
 */
namespace UploadEvent
{
    public class MCurrency
    {
        
        public class CEmployee
        {
            /// <summary>
            /// 操作类型：0没操作，1，添加，2修改，3，删除
            /// </summary>
            public int OperationType { get; set; }
            /// <summary>
            /// 人员
            /// </summary>
            public MEmployee Data { get; set; }
        }
        public class CDept
        {
            /// <summary>
            /// 操作类型：0没操作，1，添加，2修改，3，删除
            /// </summary>
            public int OperationType { get; set; }
            /// <summary>
            /// 部门
            /// </summary>
            public MDept Data { get; set; } = new MDept();
        }
        public class CJob
        {
            /// <summary>
            /// 操作类型：0没操作，1，添加，2修改，3，删除
            /// </summary>
            public int OperationType { get; set; }
            /// <summary>
            /// 职位
            /// </summary>
            public MJob Data { get; set; }
        }

        /// <summary>
        /// OperationType 1 to 12 selects the command in InterfaceController.Operation. Data names
        /// the controller, serial and door, or ControlID "-1" for every supported controller.
        /// </summary>
        public class CMOperationController
        {
            /// <summary>
            ///控制器操作类型
            /// </summary>
            public int OperationType { get; set; }
            /// <summary>
            /// 控制器
            /// </summary>
            public MOperationController Data { get; set; }
        }
    }
}
