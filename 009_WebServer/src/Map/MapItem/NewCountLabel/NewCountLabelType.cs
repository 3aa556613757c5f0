/*
 * Lists five kinds of head-count map label with fixed values 0 to 4, so reordering the members
 * does not change their numbers.
 */
namespace WebServer.Map.MapItem.NewCountLabel
{
    /// <summary>
    /// 新人数标签的种类 (MapType NewCountLabel/NewCountLabelOut/NewCountLabelCard/NewCountLabelArea/NewCountLabelInControl)
    /// </summary>
    public enum NewCountLabelType
    {
        NewCountLabelIn = 0,
        NewCountLabelOut = 1,
        NewCountLabelCard = 2,
        NewCountLabelArea = 3,
        NewCountLabelInControl = 4
    }
}
