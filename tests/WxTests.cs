/*
 * Drives the running site over HTTP by posting signed XML messages to belriMex/wx.aspx and calling
 * api.aspx, then checks each reply against the seeded data and Site.config. Helpers build the
 * message envelope, sign the query, parse the reply and flatten news titles or text content into
 * one string. Tests that change the database or citycode.ini restore them in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

// 有的测试临时改站点数据库或citycode.ini，测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 经运行中的网站(tests/run启动并写入seed.sql)测试各项功能
/// </summary>
public class WxTests
{
    const string Site = "http://127.0.0.1:8089/";
    /// <summary>
    /// Resolves to the src folder four levels above the test binary directory, where Site.config,
    /// citycode.ini and the message archive are read.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/"));
    static readonly XElement Config = XElement.Load(Root + "Config/Site.config");
    static readonly HttpClient Http = new HttpClient();

    /// <summary>
    /// Sorts the parts in ordinal order, joins them without separators and returns the lowercase
    /// hex SHA-1 of their UTF-8 bytes, so the argument order does not matter.
    /// </summary>
    static string Sign(params string[] parts)
    {
        Array.Sort(parts, StringComparer.Ordinal);
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Concat(parts)))).ToLower();
    }

    static string Get(string url) => Http.GetStringAsync(Site + url).Result;

    /// <summary>
    /// Computed once from the configured WxToken with the same timestamp and nonce it carries, so
    /// every request reuses one valid query.
    /// </summary>
    static readonly string Signed = "?signature=" + Sign(Config.Descendants("WxToken").Single().Value, "1700000000", "42") + "&timestamp=1700000000&nonce=42";

    static HttpResponseMessage Post(string msgType, string fields, string from = "user1", string query = null)
    {
        string xml = "<xml><ToUserName><![CDATA[gh_site]]></ToUserName><FromUserName><![CDATA[" + from + "]]></FromUserName><CreateTime>1700000000</CreateTime>"
            + "<MsgType><![CDATA[" + msgType + "]]></MsgType>" + fields + "<MsgId>1234567890</MsgId></xml>";
        // A null query selects the signed default, while "" sends no signature at all.
        return Http.PostAsync(Site + "belriMex/wx.aspx" + (query ?? Signed), new StringContent(xml, Encoding.UTF8, "text/xml")).Result;
    }

    static XElement Reply(string msgType, string fields) => XElement.Parse(Post(msgType, fields).Content.ReadAsStringAsync().Result);

    static XElement Text(string content) => Reply("text", "<Content><![CDATA[" + content + "]]></Content>");

    static XElement Location(string label) => Reply("location", "<Location_X>28.68</Location_X><Location_Y>115.89</Location_Y><Scale>15</Scale><Label><![CDATA[" + label + "]]></Label>");

    // Articles只含item元素
    static string[] Titles(XElement reply) => reply.Elements("Articles").Nodes().Cast<XElement>().Select(i => (string)i.Element("Title")).ToArray();

    // 临时改站点数据库
    static void Psql(string sql)
    {
        // Waits for psql to exit so the change is in place before the test posts its message.
        ProcessStartInfo psql = new ProcessStartInfo("psql") { ArgumentList = { "-h", "127.0.0.1", "-U", "wxsite", "-d", "wxsite", "-qc", sql } };
        psql.Environment["PGPASSWORD"] = "wxsite";
        Process.Start(psql).WaitForExit();
    }

    // 图文的各标题，或文本的内容
    static string Answer(XElement reply) => string.Join("|", Titles(reply)) + (string)reply.Element("Content");

    [Theory]
    [InlineData(true, "hello123")]
    [InlineData(false, "")]
    public void HandshakeEchoesOnlyForTheRightSignature(bool right, string expected)
    {
        string query = right ? Signed : "?signature=0000&timestamp=1700000000&nonce=42";
        Assert.Equal(expected, Get("belriMex/wx.aspx" + query + "&echostr=hello123"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("?signature=0000&timestamp=1700000000&nonce=42")]
    public void UnsignedMessagesAreNotAnswered(string query)
    {
        // Both an absent query and a wrong signature must get an empty body, even for a keyword
        // that has a reply.
        Assert.Equal("", Post("text", "<Content><![CDATA[帮助]]></Content>", "user1", query).Content.ReadAsStringAsync().Result);
    }

    [Theory]
    [InlineData(true, "cb(0)")]
    [InlineData(false, "cb(1)")]
    public void ApiAnswersWhetherTheSignatureMatches(bool right, string expected)
    {
        // api.aspx answers through the given callback with 0 when the signature over token,
        // timestamp and nonce matches, and 1 otherwise.
        string signature = right ? Sign("apitoken", "1700000000", "42") : "0000";
        Assert.Equal(expected, Get("api.aspx?callback=cb&token=apitoken&timestamp=1700000000&nonce=42&signature=" + signature));
    }

    [Theory]
    [InlineData("新闻", "本地新闻|图片欣赏")]
    [InlineData("文章", "秋水广场音乐喷泉|滕王阁夜景开放")]
    [InlineData("图片", "八一广场")]
    [InlineData("联系", "网站名称：南昌微站，站长姓名：张三,Email:webmaster@example.com")]
    [InlineData("微站", "微门户")]
    public void FunctionBindingsAnswerTheNodesContent(string keyword, string expected)
    {
        // A two-item news reply flattens to "本地新闻|图片欣赏", and a text reply flattens to its content
        // alone.
        Assert.Equal(expected, Answer(Text(keyword)));
    }

    [Fact]
    public void PhotoItemsLinkTheirPage()
    {
        Assert.Equal(Site + "class_1/NodeElite.aspx?ID=4", (string)Text("图片").Descendants("Url").Single());
    }

    [Fact]
    public void KeywordRulesBecomeNewsItems()
    {
        Assert.Equal(new[] { "冬季音乐节", "元旦灯会" }, Titles(Text("活动")));
    }

    [Theory]
    [InlineData("优惠")]
    [InlineData("没有这样的文章")]
    public void OtherTextGetsTheDefaultText(string content)
    {
        // A keyword without a rule and text that matches no article both fall back to the
        // configured WxTxtBox text.
        Assert.Equal(Config.Descendants("WxTxtBox").Single().Value, (string)Text(content).Element("Content"));
    }

    [Fact]
    public void CustomRulesReplyTextOrOneNewsItem()
    {
        Assert.Equal("回复“文章”查看最新文章", (string)Text("帮助").Element("Content"));
        XElement news = Text("关于");
        Assert.Equal(new[] { "关于我们" }, Titles(news));
        Assert.Equal("http://127.0.0.1:8089/about", (string)news.Descendants("Url").Single());
    }

    [Fact]
    public void TextSearchesPublishedArticles()
    {
        XElement news = Text("滕王阁");
        Assert.Equal(new[] { "滕王阁夜景开放" }, Titles(news));
        Assert.Equal(Site + "class_2/NodeElite.aspx?ID=1", (string)news.Descendants("Url").Single());
    }

    [Fact]
    public void UnsafeTextIsRefused()
    {
        // The content carries "or '1'='1", and the request is expected to fail with status 500.
        HttpResponseMessage response = Post("text", "<Content><![CDATA[滕王阁' or '1'='1]]></Content>");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }

    [Theory]
    [InlineData("南昌天气", "城市:南昌\n今天:多云转晴\n12℃~4℃\n穿衣指数:")]
    [InlineData("火星天气", "对不起！南昌微站查询不到该区域的天气")]
    public void WeatherAnswersTheCitysForecast(string content, string expected)
    {
        // StartsWith is used because the reply continues after the 穿衣指数 label.
        Assert.StartsWith(expected, (string)Text(content).Element("Content"));
    }

    [Fact]
    public void WeatherThatCannotBeFetchedAnswersEmptyText()
    {
        string ini = Root + "Config/citycode.ini", saved = File.ReadAllText(ini);
        // Adds a 上海 entry so the site attempts that city's weather, and the finally block writes
        // the saved text back for later tests.
        File.AppendAllText(ini, "上海=101020100\n");
        try
        {
            Assert.Equal("", (string)Text("上海天气").Element("Content"));
        }
        finally
        {
            File.WriteAllText(ini, saved);
        }
    }

    [Fact]
    public void ImageGetsTheSiteAsNews()
    {
        XElement item = Reply("image", "<PicUrl><![CDATA[http://127.0.0.1/a.jpg]]></PicUrl><MediaId><![CDATA[m1]]></MediaId>").Descendants("item").Single();
        Assert.Equal("南昌微站", (string)item.Element("Title"));
        Assert.Equal("南昌本地资讯与服务", (string)item.Element("Description"));
    }

    [Theory]
    [InlineData("中国江西省南昌市东湖区八一大道", "瓦罐汤馆")]
    [InlineData("中国广东省广州市天河区,体育西路", "南昌微站您的位置中国广东省广州市天河区,体育西路,暂无相关信息")]
    public void LocationFindsContentInTheUsersCity(string label, string expected)
    {
        // A city that has content lists matching titles. Otherwise the reply is text built from
        // the site name, the label and a no-information suffix.
        Assert.Equal(expected, Answer(Location(label)));
    }

    [Fact]
    public void LocationWithoutARuleAnswersNoInformation()
    {
        // The finally block sets the location rules back to Type 1 so the other location tests
        // still find them.
        Psql("UPDATE ZL_wxMsg SET Type=2 WHERE GetType='location'");
        try
        {
            Assert.EndsWith(",暂无相关信息", (string)Location("中国江西省南昌市").Element("Content"));
        }
        finally
        {
            Psql("UPDATE ZL_wxMsg SET Type=1 WHERE GetType='location'");
        }
    }

    [Fact]
    public void MessagesAndRepliesAreArchived()
    {
        // A unique sender lets the test select only its own archive files, and start is set a
        // second early to allow for timestamp rounding.
        string from = "archive" + Guid.NewGuid().ToString("N");
        DateTime start = DateTime.Now.AddSeconds(-1);
        Post("text", "<Content><![CDATA[帮助]]></Content>", from);
        string[] saved = Directory.GetFiles(Root + "UploadFiles/weixin/text/").Where(f => File.GetLastWriteTime(f) >= start)
            .Select(File.ReadAllText).Where(x => x.Contains(from)).ToArray();
        // Two files are expected: the incoming message and the reply, the reply recognized by its
        // text.
        Assert.Equal(2, saved.Length);
        Assert.Contains(saved, x => x.Contains("查看最新文章"));
    }

    [Fact]
    public void UnhandledMessagesGetAnEmptyAnswer()
    {
        // A voice message still gets status 200, with an empty body.
        HttpResponseMessage response = Post("voice", "<MediaId><![CDATA[m1]]></MediaId><Format><![CDATA[amr]]></Format>");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("", response.Content.ReadAsStringAsync().Result);
    }
}
