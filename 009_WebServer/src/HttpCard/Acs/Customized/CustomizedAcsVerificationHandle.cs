/*
 * Chooses the access check from the Open setting of GlobalAPConfig.CustomizedAcsVerification1,
 * logging the value first. "1", "2", "3", "5", "6" and "7" each select their customized class. Any
 * other value, including "4" or empty, returns the plain BaseCustomizedAcsVerification. Each call
 * builds a new instance.
 */
namespace WebServer.HttpCard.Acs.Customized
{
    public class CustomizedAcsVerificationHandle
    {

        public static BaseCustomizedAcsVerification GetBaseCustomizedAcsVerification()
        {
            TestLog.SetLog("GetBaseCustomizedAcsVerification:"+AcsSystem.GlobalAPConfig.CustomizedAcsVerification1.DataModel.Open);
            switch (AcsSystem.GlobalAPConfig.CustomizedAcsVerification1.DataModel.Open)
            {
                case "1":
                    return new CustomizedAcsVerification1();//进出
                case "2":
                    return new CustomizedAcsVerification2();//禁班令
                case "3":
                    return new CustomizedAcsVerification3();//禁令
                case "5":
                    return new CustomizedAcsVerification5();//检查卡权限
                case "6":
                    return new CustomizedAcsVerification6();
                case "7":
                    return new CustomizedAcsVerification7();
                default:
                    return new BaseCustomizedAcsVerification();//原方法，都不开
            }
        }
    }
}
