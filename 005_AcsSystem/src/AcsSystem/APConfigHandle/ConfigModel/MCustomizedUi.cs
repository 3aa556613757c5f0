/*
 * Holds the Index value that CustomizedUiNode loads, typed as int.
 */
using System;

namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MCustomizedUi
    {
        public int Index { get; set; }
    }
}
