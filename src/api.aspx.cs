/*
 * Answers each page request with a JSONP-style call: it passes 0 when the SHA-1 of the sorted,
 * joined token, timestamp and nonce matches the supplied signature, and 1 otherwise.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Drawing.Imaging;

/// <summary>
/// 对外输出模块
/// </summary>
public partial class Api : System.Web.UI.Page
{
    /// <summary>
    /// Set from the query string on each load; if it is absent, the output is just "(0)" or "(1)".
    /// </summary>
    string callback = "";

    protected void Page_Load(object sender, System.EventArgs e)
    {
        callback = Request.QueryString["callback"];
        Response.ContentType = "application/json";
        GetResult();
    }

    private void GetResult()
    {
        string token = Request["token"];
        string timestamp = Request["timestamp"];
        string nonce = Request["nonce"];
        string signatureValue = Request["signature"];
        string[] ArrTmp ={ token, timestamp, nonce };
        string tmpStr;
        // Sorting makes the hash independent of parameter order: values "b", "a" and "c" always
        // join as "abc".
        Array.Sort(ArrTmp);    //字典排序   
        tmpStr = string.Join("", ArrTmp);


        tmpStr = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(tmpStr, "SHA1");   //sha-1加密
        // The hash comes back as uppercase hex, so it must be lowercased to match a lowercase
        // signature exactly.
        tmpStr = tmpStr.ToLower();    //所有字符转为小写 
        if (tmpStr == signatureValue)
        {
            Response.Write(callback + "(0)");
        }
        else
        {
            Response.Write(callback + "(1)");
        }
    }
}
