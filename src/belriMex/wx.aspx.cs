using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using ZoomLa.BLL;
using System.Data;
using ZoomLa.Model;
using System.Data.SqlClient;
using ZoomLa.Common;
using System.Runtime.InteropServices;
using System.Net;
using ZoomLa.Components;
using ZoomLa.SQLDAL;

namespace belriMex
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// INI file that ReadIni reads, built from the application base directory; city codes are
        /// read from its CityCode section.
        /// </summary>
        private String iniPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\Config\\citycode.ini";
        /// <summary>
        /// Output buffer shared by every ReadIni call on this page instance; its capacity of 50
        /// matches the size passed to GetPrivateProfileString, so longer values come back cut to
        /// fit that buffer.
        /// </summary>
        private StringBuilder ctcode = new StringBuilder(50);//声明一个临时容器。所有结果将放入此容器
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key,
string val, string filePath);
        /// <summary>
        /// Win32 INI reader: copies the value of key under section into retVal, or def when the key
        /// is absent, writing at most size characters including the terminator.
        /// </summary>
        [DllImport("kernel32",  EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Builds the reply in one pass: verify, flatten the request into Splitcode, try the
        /// stored-rule lookups in a fixed priority, fall back to per-type handling, then write and
        /// archive. Each branch only assigns xmlstr, and an empty xmlstr means nothing is written
        /// or saved.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            B_wxMsg wxmsg = new B_wxMsg();
            DataTable wx = new DataTable();

            B_Node bnode = new B_Node();

            // Short-circuit order matters: Checktoken runs only when a signature is present, and
            // on success it has already written echostr to the response before any message is
            // parsed.
            if (string.IsNullOrEmpty(Request["signature"]) || !Checktoken())
            {
                return;
            }
            #region 消息
            string postStr = "";
            XmlDocument doc1 = new XmlDocument();
            // With no resolver, references in the posted document to external DTDs or entities are
            // not fetched while it loads.
            doc1.XmlResolver = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                doc1.Load(Request.InputStream);
                XmlElement root = doc1.DocumentElement;
                if (root != null)
                {
                    foreach (XmlNode newsNode in root.ChildNodes)
                    {
                        // Re-selects the child by name, so repeated element names all resolve to
                        // the first element with that name.
                        XmlNodeList newsItemNodes = doc1.DocumentElement.SelectSingleNode(newsNode.Name).ChildNodes;
                        foreach (XmlNode newsItemNode in newsItemNodes)
                        {
                            // An element one level down that has children contributes each of its
                            // children's InnerText. A text node contributes its own text, so an
                            // element with no content at all adds no entry and shifts every later
                            // position.
                            if (newsItemNode.HasChildNodes)
                            {
                                XmlElement xe = (XmlElement)newsItemNode;
                                XmlNodeList xmlnode = xe.ChildNodes;
                                int count = xmlnode.Count;
                                for (int i = 0; i < count; i++)
                                {
                                    sb.AppendFormat("{0}\u0001", xmlnode.Item(i).InnerText);
                                }
                            }
                            else
                            {
                                string value = newsItemNode.InnerText;
                                sb.AppendFormat("{0}\u0001", value);
                            }

                        }

                    }
                }

                // Trailing separators are dropped; any load or parse exception is swallowed and
                // leaves postStr empty, which skips all reply logic.
                postStr = sb.ToString().TrimEnd('\u0001');
            }
            catch (Exception)
            {
            }
            #endregion
            string text = "";
            if (!string.IsNullOrEmpty(postStr))
            {
                /*
                     *  [0]  [1]  [2]     [3]    [4]
                     * 开发者微信用户账号,用户账号，创建时间，消息类型，消息内容
                     * */
                string[] Splitcode = postStr.Split('\u0001');
                string title = "";
                string neirong;
                int size = 0;
                string description = "";
                string picurl;
                int nodeid = 0;
                int classid = 0;
                string stringBuilder = "";
                string p;
                string classname;
                // Fewer than five fields means no reply and no saved files.
                if (Splitcode.Length > 4)
                {
                    #region 自定义回复
                    XmlDocument xmlDoc = new XmlDocument();
                    string xmlstr = "";
                    // Reply timestamp in Unix seconds, shared by every reply template below.
                    Int64 CreateTime = System.DateTimeOffset.Now.ToUnixTimeSeconds();
                    /// 1.精确查询
                    DataTable keyword = wxmsg.SelByTKT(Splitcode[3], Splitcode[4], 3);//数据库中内容搜索
                    // The three SelByTKT calls differ only in their last argument; the chain below
                    // tries the mode-1 result first, then mode 3, then mode 0, and uses the
                    // per-type handling only after those.
                    wx = wxmsg.SelByTKT(Splitcode[3], Splitcode[4], 0);//添加拿到数据库中表的内容

                    DataTable deafaul = wxmsg.SelByTKT(Splitcode[3], Splitcode[4], 1);

                    // The first row's Title picks the reply kind (NodeID, Artice, Photo, Tel or
                    // SmallSite), and its Content holds a node id for all but Tel; any other Title
                    // leaves xmlstr empty.
                    if (deafaul != null && deafaul.Rows.Count > 0)
                    {
                        if (deafaul.Rows[0]["Title"].ToString() == "NodeID")
                        {
                            nodeid = DataConverter.CLng(deafaul.Rows[0]["Content"].ToString());
                            // Each returned node becomes one article item linking to
                            // /class_<NodeID>/NodePage.aspx; two nodes give ArticleCount 2 and two
                            // concatenated <item> blocks.
                            DataTable node = bnode.GetNodes(nodeid);
                            size = node.Rows.Count;
                            if (node != null && node.Rows.Count > 0)
                            {
                                for (int i = 0; i < node.Rows.Count; i++)
                                {
                                    description = node.Rows[i]["Meta_Description"].ToString();
                                    picurl = node.Rows[i]["NodePicUrl"].ToString();
                                    title = node.Rows[i]["NodeName"].ToString();
                                    nodeid = DataConverter.CLng(node.Rows[i]["NodeID"].ToString());
                                    if (picurl == "")
                                    {
                                        // Logo fallback joins SiteUrl and LogoUrl directly, with
                                        // no separator added.
                                        picurl = SiteConfig.SiteInfo.SiteUrl + SiteConfig.SiteInfo.LogoUrl;
                                    }
                                    stringBuilder = stringBuilder + "<item>" +
                                         "<Title><![CDATA[" + title + "]]></Title>" +
                                         "<Description><![CDATA[" + description + "]]></Description>" +
                                         "<PicUrl><![CDATA[" + picurl + "]]></PicUrl>" +
                                         "<Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/class_" + nodeid + "/NodePage.aspx]]></Url>" +
                                             "</item>";
                                }
                                text = stringBuilder;

                            }
                            // Sender and recipient are swapped: ToUserName gets the sender from
                            // [1] and FromUserName gets [0]. With no node rows the reply still
                            // goes out with ArticleCount 0 and an empty Articles element.
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>" + size + "</ArticleCount> <Articles>" + text + "</Articles><FuncFlag>1</FuncFlag></xml>";
                        }
                        else if (deafaul.Rows[0]["Title"].ToString() == "Artice")
                        {
                            nodeid = DataConverter.CLng(deafaul.Rows[0]["Content"].ToString());
                            string table2 = "ZL_CommonModel left join ZL_C_Article on ZL_CommonModel.ItemID=ZL_C_Article.ID";
                            // Selects published rows (Status=99) whose NodeID or FirstNodeID is
                            // the configured node, newest first, with 10 passed as the last
                            // argument. nodeid went through CLng, so only a number is spliced into
                            // the condition.
                            DataTable artice = Sql.Sels(table2, "(NodeID=" + nodeid + " or  FirstNodeID=" + nodeid + ") And Status=99  And TableName='ZL_C_Article'", "CreateTime Desc", 10);

                            if (artice != null && artice.Rows.Count > 0)
                            {
                                size = artice.Rows.Count;
                                for (int i = 0; i < artice.Rows.Count; i++)
                                {
                                    p = artice.Rows[i]["synopsis"].ToString();
                                    picurl = artice.Rows[i]["Pic"].ToString();
                                    title = artice.Rows[i]["Title"].ToString();
                                    classid = DataConverter.CLng(artice.Rows[i]["GeneralID"].ToString());
                                    if (picurl == "")
                                    {
                                        picurl = SiteConfig.SiteInfo.SiteUrl + SiteConfig.SiteInfo.LogoUrl;
                                    }
                                    else
                                    {
                                        // Stored picture paths are relative, so they are prefixed
                                        // with SiteUrl plus /uploadfiles/.
                                        picurl = SiteConfig.SiteInfo.SiteUrl + "/uploadfiles/" + picurl;
                                    }
                                    stringBuilder = stringBuilder + "<item>" +
                                         "<Title><![CDATA[" + title + "]]></Title>" +
                                         "<Description><![CDATA[" + p + "]]></Description>" +
                                         "<PicUrl><![CDATA[" + picurl + "]]></PicUrl>" +
                                         "<Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/class_" + nodeid + "/NodeElite.aspx?ID=" + classid + "]]></Url>" +
                                             "</item>";
                                }

                                text = stringBuilder;

                            }
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>" + size + "</ArticleCount> <Articles>" + text + "</Articles><FuncFlag>1</FuncFlag></xml>";
                        }
                        else if (deafaul.Rows[0]["Title"].ToString() == "Photo")
                        {
                            nodeid = DataConverter.CLng(deafaul.Rows[0]["Content"].ToString());
                            string table2 = "ZL_CommonModel left join ZL_C_Photo on ZL_CommonModel.ItemID=ZL_C_Photo.ID";
                            // Same shape as the article branch, but over photo rows, with
                            // PhotoUrlThum as the picture.
                            DataTable artice = Sql.Sels(table2, "(NodeID=" + nodeid + " or  FirstNodeID=" + nodeid + ") And Status=99 And TableName='ZL_C_Photo'", "CreateTime Desc", 10);
                            size = artice.Rows.Count;
                            if (artice != null && artice.Rows.Count > 0)
                            {
                                for (int i = 0; i < artice.Rows.Count; i++)
                                {
                                    p = artice.Rows[i]["synopsis"].ToString();
                                    picurl = artice.Rows[i]["PhotoUrlThum"].ToString();
                                    title = artice.Rows[i]["Title"].ToString();
                                    classid = DataConverter.CLng(artice.Rows[i]["GeneralID"].ToString());
                                    if (picurl == "")
                                    {
                                        picurl = SiteConfig.SiteInfo.SiteUrl + SiteConfig.SiteInfo.LogoUrl;
                                    }
                                    else
                                    {
                                        picurl = SiteConfig.SiteInfo.SiteUrl + "/uploadfiles/" + picurl;
                                    }
                                    stringBuilder = stringBuilder + "<item>" +
                                         "<Title><![CDATA[" + title + "]]></Title>" +
                                         "<Description><![CDATA[" + p + "]]></Description>" +
                                         "<PicUrl><![CDATA[" + picurl + "]]></PicUrl>" +
                                         "<Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/class_" + nodeid + "/NodeElite.aspx?ID=" + classid + "]]></Url>" +
                                             "</item>";
                                }
                                text = stringBuilder;

                            }
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>" + size + "</ArticleCount> <Articles>" + text + "</Articles><FuncFlag>1</FuncFlag></xml>";
                        }
                        else if (deafaul.Rows[0]["Title"].ToString() == "Tel")
                        {
                            // Text reply with the site name, webmaster name and webmaster email
                            // from SiteConfig.
                            classname = "网站名称：" + SiteConfig.SiteInfo.SiteName + "，站长姓名：" + SiteConfig.SiteInfo.Webmaster + ",Email:" + SiteConfig.SiteInfo.WebmasterEmail;

                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[" + classname + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                        }
                        else if (deafaul.Rows[0]["Title"].ToString() == "SmallSite")
                        {
                            nodeid = DataConverter.CLng(deafaul.Rows[0]["Content"].ToString());
                            // Single fixed item linking to /class_<id>/default.aspx; unlike the
                            // other logo uses, a "/" is inserted between SiteUrl and LogoUrl.
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount> <Articles><item><Title><![CDATA[微门户]]></Title><Description><![CDATA[]]></Description><PicUrl><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/" + SiteConfig.SiteInfo.LogoUrl + "]]></PicUrl><Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/class_" + nodeid + "/default.aspx]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
                        }

                    }
                    else if (keyword != null && keyword.Rows.Count > 0)
                    {
                        // The first keyword row's MsgType decides. For news, every keyword row
                        // becomes an item, using its stored LinkUrl as the link.
                        if (keyword.Rows[0]["MsgType"].ToString() == "news")
                        {
                            size = keyword.Rows.Count;
                            for (int i = 0; i < keyword.Rows.Count; i++)
                            {
                                title = keyword.Rows[i]["Title"].ToString();
                                description = keyword.Rows[i]["Content"].ToString();
                                // Picture is built from ObjUrl first and replaced by the site logo
                                // when ObjUrl is empty.
                                picurl = SiteConfig.SiteInfo.SiteUrl + "/uploadfiles/" + keyword.Rows[i]["ObjUrl"].ToString();
                                string linkUrl = keyword.Rows[i]["LinkUrl"].ToString();
                                if (keyword.Rows[i]["ObjUrl"].ToString() == "")
                                {
                                    picurl = SiteConfig.SiteInfo.SiteUrl + SiteConfig.SiteInfo.LogoUrl;
                                }


                                stringBuilder = stringBuilder + "<item>" +
                                     "<Title><![CDATA[" + title + "]]></Title>" +
                                     "<Description><![CDATA[" + description + "]]></Description>" +
                                     "<PicUrl><![CDATA[" + picurl + "]]></PicUrl>" +
                                     "<Url><![CDATA[" + linkUrl + "]]></Url>" +
                                         "</item>";
                            }
                            text = stringBuilder;
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>" + size + "</ArticleCount> <Articles>" + text + "</Articles><FuncFlag>1</FuncFlag></xml>";
                        }
                        else if (Splitcode[4].IndexOf("天气") > -1)
                        {
                            // ReadIni is called twice with the same key; each call overwrites the
                            // shared ctcode buffer.
                            if (ReadIni(Splitcode[4].Replace("天气", "")) != "")
                            {
                                // A failed fetch returns "", which getstr turns into "" (one
                                // field, below its minimum), so the reply is sent with empty
                                // content.
                                string abc = getstr(GetWeither("http://m.weather.com.cn/data/" + ReadIni(Splitcode[4].Replace("天气", "")) + ".html", Encoding.UTF8));
                                xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + abc + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                            }
                            else
                            {
                                string zuix = "对不起！" + SiteConfig.SiteInfo.SiteName + "查询不到该区域的天气，请输入：“城市名字+天气”。如：南昌天气！";
                                xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + zuix + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                            }
                        }
                        else
                        {
                            // Fallback text from the WxTxtBox site option, used when keyword rows
                            // exist but none of the above applies.
                            neirong = SiteConfig.SiteOption.WxTxtBox;
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + neirong + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                        }

                    }
                    else if (wx != null && wx.Rows.Count > 0)
                    {
                        // Only the first mode-0 row is used; a MsgType other than text or news
                        // leaves xmlstr empty.
                        if (wx.Rows[0]["MsgType"].ToString() == "text")
                        {
                            neirong = wx.Rows[0]["Content"].ToString();
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[" + neirong + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                        }
                        else if (wx.Rows[0]["MsgType"].ToString() == "news")
                        {
                            // Single item whose picture is always /uploadfiles/ plus ObjUrl, with
                            // no logo fallback.
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount> <Articles><item><Title><![CDATA[" + wx.Rows[0]["Title"].ToString() + "]]></Title><Description><![CDATA[" + wx.Rows[0]["Content"].ToString() + "]]></Description><PicUrl><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/uploadfiles/" + wx.Rows[0]["ObjUrl"].ToString() + "]]></PicUrl><Url><![CDATA[" + wx.Rows[0]["LinkUrl"].ToString() + "]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
                        }
                    }
                    else if (wx.Rows.Count == 0 && deafaul.Rows.Count == 0)
                    {
                        #region 操作
                        if (Splitcode[3] == "text")//文字
                        {
                            #region 文字判断
                            // The raw content goes through SafeSC.CheckDataEx before it is used in
                            // the title search below.
                            SafeSC.CheckDataEx(Splitcode[4]);
                            // Single quotes are doubled so the text stays inside the like literal,
                            // for example it's becomes it''s; this matches published articles
                            // whose title contains the text, newest first.
                            DataTable article = ZoomLa.SQLDAL.Sql.Sels("ZL_CommonModel left join ZL_C_Article on ZL_CommonModel.ItemID=ZL_C_Article.ID", "TableName='ZL_C_Article' And Status=99 And Title like '%" + Splitcode[4].Replace("'", "''") + "%'", "CreateTime Desc", 10);
                            if (article != null && article.Rows.Count > 0)
                            {
                                size = article.Rows.Count;
                                for (int i = 0; i < size; i++)
                                {
                                    p = article.Rows[i]["synopsis"].ToString();
                                    picurl = article.Rows[i]["Pic"].ToString();
                                    title = article.Rows[i]["Title"].ToString();
                                    classid = DataConverter.CLng(article.Rows[i]["GeneralID"].ToString());
                                    // Unlike the configured-node branches, each link uses the
                                    // row's own NodeID.
                                    nodeid = DataConverter.CLng(article.Rows[i]["NodeID"].ToString());
                                    if (picurl == "")
                                    {
                                        picurl = SiteConfig.SiteInfo.SiteUrl + SiteConfig.SiteInfo.LogoUrl;
                                    }
                                    else
                                    {
                                        picurl = SiteConfig.SiteInfo.SiteUrl + "/uploadfiles/" + picurl;
                                    }
                                    stringBuilder = stringBuilder + "<item>" +
                                         "<Title><![CDATA[" + title + "]]></Title>" +
                                         "<Description><![CDATA[" + p + "]]></Description>" +
                                         "<PicUrl><![CDATA[" + picurl + "]]></PicUrl>" +
                                         "<Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/class_" + nodeid + "/NodeElite.aspx?ID=" + classid + "]]></Url>" +
                                             "</item>";
                                }
                                text = stringBuilder;
                                xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>" + size + "</ArticleCount> <Articles>" + text + "</Articles><FuncFlag>1</FuncFlag></xml>";
                            }
                            else if (Splitcode[4].IndexOf("天气") > -1)
                            {
                                if (ReadIni(Splitcode[4].Replace("天气", "")) != "")
                                {
                                    string abc = getstr(GetWeither("http://m.weather.com.cn/data/" + ReadIni(Splitcode[4].Replace("天气", "")) + ".html", Encoding.UTF8));
                                    xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + abc + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                                }
                                else
                                {
                                    string zuix = "对不起！" + SiteConfig.SiteInfo.SiteName + "查询不到该区域的天气，请输入：“城市名字+天气”。如：南昌天气！";
                                    xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + zuix + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                                }
                            }
                            else
                            {
                                neirong = SiteConfig.SiteOption.WxTxtBox;
                                xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + neirong + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                            }
                            #endregion
                        }
                        else if (Splitcode[3] == "image")//图片
                        {
                            #region 图片处理
                            string mid = Request["MsgId"];
                            // Image messages always get one item pointing to the site home page,
                            // built from the site name, meta description and logo.
                            xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount> <Articles><item><Title><![CDATA[" + SiteConfig.SiteInfo.SiteName + "]]></Title><Description><![CDATA[" + SiteConfig.SiteInfo.MetaDescription + "]]></Description><PicUrl><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/" + SiteConfig.SiteInfo.LogoUrl + "]]></PicUrl><Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
                            #endregion
                        }
                        else if (Splitcode[3] == "location")//位置
                        {
                            #region 位置处理
                            string sql;
                            // Location lookup is enabled only when the first matching rule has
                            // Title "LBS"; its Content holds a node id and its Keys value names
                            // the column to match.
                            DataTable node = wxmsg.Sel("GetType='location' And Type=1", "");
                            if (node.Rows.Count > 0 && node.Rows[0]["Title"].ToString() == "LBS")
                            {
                                try
                                {
                                    B_Model bmodel = new B_Model();
                                    B_Node bnodes = new B_Node();
                                    DataTable getlocation = new DataTable();
                                    nodeid = DataConverter.CLng(node.Rows[0]["Content"].ToString());//判断类
                                    // The node's ContentModel may be a comma list; for "12,15" the
                                    // first entry "12" is used, while a single value is used as it
                                    // stands.
                                    DataTable nodeinfo = bnodes.Select_Where("NodeID=" + nodeid + "", "ContentModel", "");
                                    if (nodeinfo.Rows.Count > 0 && nodeinfo.Rows[0]["ContentModel"] != null)
                                    {
                                        string cmname = nodeinfo.Rows[0]["ContentModel"].ToString();
                                        string[] bs = cmname.Split(',');
                                        if (bs.Length > 1 && bs[0] != "")
                                        {
                                            cmname = bs[0];
                                        }
                                        M_ModelInfo model = bmodel.GetModelById(DataConverter.CLng(cmname));
                                        // Table and column names come from the model and the rule
                                        // and are spliced in as text; the location value is passed
                                        // as the @Location parameter.
                                        sql = "select * from ZL_CommonModel left join " + model.TableName + " on ZL_CommonModel.ItemID=" + model.TableName + ".ID where (NodeID=" + nodeid + " or FirstNodeID=" + nodeid + ") And " + node.Rows[0]["Keys"].ToString() + " like @Location";
                                        // Builds the like pattern from the place text in [7]:
                                        // "中国江西省南昌市东湖区" splits at 市 into "中国江西省南昌", drops 中国,
                                        // turns 省 into "省|", then appends "市%", giving "江西省|南昌市%".
                                        SqlParameter[] sp = new SqlParameter[] { new SqlParameter("@Location", Splitcode[7].Split('市')[0].Replace("中国", "").Replace("省", "省|") + "市%") };
                                        getlocation = SqlHelper.ExecuteTable(CommandType.Text, sql, sp);
                                    }
                                    if (getlocation != null && getlocation.Rows.Count > 0)
                                    {
                                        size = getlocation.Rows.Count;
                                        for (int i = 0; i < getlocation.Rows.Count; i++)
                                        {
                                            p = getlocation.Rows[i]["synopsis"].ToString();
                                            picurl = getlocation.Rows[i]["Pic"].ToString();
                                            title = getlocation.Rows[i]["Title"].ToString();
                                            // Each row's GeneralID becomes the link
                                            // /Item/<id>.aspx.
                                            nodeid = DataConverter.CLng(getlocation.Rows[i]["GeneralID"].ToString());
                                            if (picurl == "")
                                            {
                                                picurl = SiteConfig.SiteInfo.SiteUrl + SiteConfig.SiteInfo.LogoUrl;
                                            }
                                            else
                                            {
                                                picurl = SiteConfig.SiteInfo.SiteUrl + "/uploadfiles/" + picurl;
                                            }
                                            stringBuilder = stringBuilder + "<item>" +
                                                 "<Title><![CDATA[" + title + "]]></Title>" +
                                                 "<Description><![CDATA[" + p + "]]></Description>" +
                                                 "<PicUrl><![CDATA[" + picurl + "]]></PicUrl>" +
                                                 "<Url><![CDATA[" + SiteConfig.SiteInfo.SiteUrl + "/Item/" + nodeid + ".aspx]]></Url>" +
                                                     "</item>";
                                        }
                                        text = stringBuilder;
                                        xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName><FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName><CreateTime>" + CreateTime + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>" + size + "</ArticleCount> <Articles>" + text + "</Articles><FuncFlag>1</FuncFlag></xml>";
                                    }
                                    else
                                    {
                                        // No matching rows gives a text reply quoting the place
                                        // text.
                                        neirong = SiteConfig.SiteInfo.SiteName + "您的位置" + Splitcode[7] + ",暂无相关信息";
                                        xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + neirong + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                                    }

                                }
                                catch
                                {
                                    // Any exception in the lookup, including an index error when
                                    // [7] does not exist, falls back to a text reply; this version
                                    // adds a <br /> before the place text.
                                    neirong = SiteConfig.SiteInfo.SiteName + "您的位置" + "<br />" + Splitcode[7] + ",暂无相关信息";
                                    xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + neirong + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                                }
                            }
                            else
                            {
                                // A missing or non-LBS rule gives the same text reply as the
                                // exception path.
                                neirong = SiteConfig.SiteInfo.SiteName + "您的位置" + "<br />" + Splitcode[7] + ",暂无相关信息";
                                xmlstr = "<xml><ToUserName><![CDATA[" + Splitcode[1] + "]]></ToUserName>" + "<FromUserName><![CDATA[" + Splitcode[0] + "]]></FromUserName>" + "<CreateTime>" + CreateTime + "</CreateTime>" + "<MsgType><![CDATA[text]]></MsgType>" + "<Content><![CDATA[" + neirong + "]]></Content><FuncFlag>0</FuncFlag></xml>";
                            }
                            #endregion
                        }
                        #endregion
                    }
                    // The reply is written before the empty check, so an empty xmlstr adds nothing
                    // to the response and skips archiving.
                    Response.Write(xmlstr);
                    if (xmlstr == "")
                    {
                        return;
                    }
                    // Re-parses the reply so it can be saved as a document below.
                    xmlDoc.LoadXml(xmlstr);
                    #region 存在文件夹
                    // Timestamp with seven fractional-second digits; the "H" prefix separates the
                    // reply copy from the request copy saved next to it.
                    string replyName = "H" + System.DateTime.Now.ToString("yyyyMMddHHmmssfffffff");

                    // GetFullPath collapses any relative segments, so the StartsWith check only
                    // lets files be saved when the message-type folder resolves inside
                    // UploadFiles\weixin; a type such as ..\x resolves outside and nothing is
                    // saved.
                    string wxbase = Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory + "\\\\UploadFiles\\weixin\\");
                    string wxfolder = Path.GetFullPath(wxbase + Splitcode[3] + "\\");
                    if (wxfolder.StartsWith(wxbase, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!Directory.Exists(wxfolder))
                        {
                            Directory.CreateDirectory(wxfolder);
                        }
                        xmlDoc.Save(wxfolder + replyName + ".xml");
                        // Taken after the reply is saved, so the request copy's name normally
                        // differs from the reply's timestamp.
                        string fileName = System.DateTime.Now.ToString("yyyyMMddHHmmssfffffff");

                        // Saves the original posted document as loaded, not the flattened fields.
                        doc1.Save(wxfolder + fileName + ".xml");
                    }
                    #endregion
                    #endregion
                }
            }
        }
        //微信验证部分
        protected bool Checktoken()
        {
            // Signature check: token, timestamp and nonce are sorted, joined and SHA-1 hashed,
            // then compared with the lower-case hex signature. For token "t", timestamp "1" and
            // nonce "n", the sorted join is "1nt".
            string token = SiteConfig.SiteOption.WxToken;
            string timestamp = Request["timestamp"];
            string nonce = Request["nonce"];
            string signature = Request["signature"];
            string echostr = Request["echostr"];
            string[] tmpArr = { token, timestamp, nonce };
            // Array.Sort uses the default string comparer, which is culture-sensitive; absent
            // query values are null, and string.Join treats them as empty.
            Array.Sort(tmpArr);//字典排序
            string tmpStr = string.Join("", tmpArr);
            tmpStr = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(tmpStr, "SHA1");
            // The hashing helper returns upper-case hex, so it is lowered before the exact
            // comparison.
            tmpStr = tmpStr.ToLower();
            if (tmpStr == signature)
            {
                // Echoes echostr on every successful check; when a request carries no echostr,
                // this writes nothing, and the message reply follows.
                Response.Write(echostr);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取天气
        /// url:请求地址;
        /// encoding:编码;
        /// </summary>
        /// <param name="url"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string GetWeither(string url, Encoding encoding)
        {
            string result = string.Empty;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            try
            {
                // Waits up to 20 seconds and does not follow redirects, so a redirect status
                // yields "".
                request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = "";
                request.Timeout = 20000;
                request.AllowAutoRedirect = false;
                response = (HttpWebResponse)request.GetResponse();
                // Only a 200 response is read, and only when ContentLength is below 1 MiB; an
                // unknown length is reported as -1, so it passes this test.
                if (response.StatusCode == HttpStatusCode.OK && response.ContentLength < 1024 * 1024)
                {
                    reader = new StreamReader(response.GetResponseStream(), encoding);
                    string content = reader.ReadToEnd();
                    // Returning inside try still runs the finally block, which closes the response
                    // and the reader.
                    return content;
                }
            }
            catch
            {
            }
            finally
            {
                //释放资源
                if (response != null)
                {
                    // Any exception or other status falls through to the empty result, so callers
                    // never get null.
                    response.Close();
                    response = null;
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (request != null)
                {
                    request = null;
                }
            }
            return result;
        }
        //格式处理
        protected string getstr(string str)
        {
            string ss1;
            // Strips the outer weatherinfo wrapper and every double quote, leaving "key:value"
            // pairs joined by commas; for example {"weatherinfo":{"city":"X",...}} becomes
            // city:X,...
            string a = str.Replace("{\"weatherinfo\":{", "").Replace("}}", "").Replace("\"", "").Replace("\"", "").Replace("\"", "");
            string[] s = a.Split(new Char[] { ',' });
            // Fewer than 81 comma-separated fields returns "", which also covers the empty string
            // from a failed fetch.
            if (s.Length < 81)
            {
                return "";
            }
            // Fields are taken by fixed position; a comma inside any value shifts every later
            // position. Each chosen field has its key prefix replaced with a label or removed.
            s[0] = s[0].Replace("city:", "城市:");
            s[19] = s[19].Replace("weather1:", "今天:");
            s[7] = s[7].Replace("temp1:", "");
            s[66] = s[66].Replace("index_d:", "穿衣指数:");
            s[80] = s[80].Replace("index_cl:", "晨练指数:");
            s[71] = s[71].Replace("index_xc:", "洗车指数:");
            s[72] = s[72].Replace("index_tr:", "旅游指数:");
            s[20] = s[20].Replace("weather2:", "明天:");
            s[8] = s[8].Replace("temp2:", "");
            s[21] = s[21].Replace("weather3:", "后天:");
            s[9] = s[9].Replace("temp3:", "");
            // Joins the chosen fields in display order, one per line, with a trailing newline.
            ss1 = s[0] + '\n' + s[19] + '\n' + s[7] + '\n' + s[66] + '\n' + s[80] + '\n' + s[71] + '\n' + s[72] + '\n' + s[20] + '\n' + s[8] + '\n' + s[21] + '\n' + s[9] + '\n';
            return ss1;
        }
        //读取INI中的城市代码
        protected string ReadIni(string city)
        {
            try
            {
                // Looks up the city as a key in the CityCode section; a missing key leaves ctcode
                // holding the empty default, so the caller sees "".
                GetPrivateProfileString("CityCode", city, "", ctcode, 50, iniPath);
                string info = ctcode.ToString();
                return info;
            }
            catch
            {
                // A failure of the native call returns "", which callers treat as an unknown city.
                return "";
            }
        }
    }
}
