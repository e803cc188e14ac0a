using System;

namespace ZoomLa.BLL
{
    /// <summary>
    /// 内容
    /// </summary>
    public class B_Content
    {
    }
}
