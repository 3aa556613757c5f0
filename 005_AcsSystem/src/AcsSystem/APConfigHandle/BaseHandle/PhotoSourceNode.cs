/*
 * Binds the "PhotoSource" node to MPhotoSource, with Type defaulting to the text "EmployeeCode"
 * when it is absent.
 */
using AcsSystem.APConfigHandle.ConfigModel;
using System;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class PhotoSourceNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MPhotoSource>();
        }

        public MPhotoSource DataModel = new MPhotoSource();

        public PhotoSourceNode()
        {
            NodeName = "PhotoSource";

            defaultNodeData["Type"] = "EmployeeCode";
            LoadData();
        }

    }
}
