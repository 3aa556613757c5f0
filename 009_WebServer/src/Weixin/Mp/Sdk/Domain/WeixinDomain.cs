/*
 * Data shapes for WeChat follower data: User holds one follower's profile as read from user/info,
 * and AttentionsData holds the OpenID list inside a user/get reply.
 */
using System.Collections.Generic;

namespace Weixin.Mp.Sdk.Domain
{
    /// <summary>
    /// 关注者信息 (user/info)
    /// </summary>
    public class User
    {
        public int Subscribe { get; set; }
        public string OpenId { get; set; }
        public string NickName { get; set; }
        public int Sex { get; set; }
        public string Language { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string HeadImgUrl { get; set; }
        public long SubscribeTime { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// 关注者列表的 data 部分 (user/get)
    /// </summary>
    public class AttentionsData
    {
        /// <summary>
        /// The lower-case name matches the JSON key, so Json.NET maps it. The list starts empty
        /// rather than null.
        /// </summary>
        public List<string> openid { get; set; } = new List<string>();
    }
}
