/*
 * Checks the string-producing helpers of the web layer without touching the database. These cover
 * HTML form controls; the make template engine's include, function, conditional, paging and cookie
 * tags; the Sign request signature; and XmlHelper serialisation of a WeChat pay result. Each test
 * builds its input inline and compares the exact output or key fragments of it. The template test
 * first points make at a temporary web root by writing WebRootPath.txt into the application base
 * directory.
 */
using System.Security.Cryptography;
using System.Text;
using Library;
using Microsoft.AspNetCore.Http;
using MySystem;
using Xunit;

namespace Library.Tests
{
    /// <summary>
    /// Form controls, page templates, request signature and WeChat-pay XML.
    /// </summary>
    public class PageTests
    {
        [Fact]
        public void FormControlsRenderEncodedValuesAndSelections()
        {
            // The value is HTML-encoded, so < becomes &lt;, and both name and id take the first
            // argument.
            Assert.Equal("<input type=\"text\" name=\"t\" id=\"t\" value=\"&lt;b&gt;\" class=\"c\" placeholder=\"p\" />", Control.inputText("t", "<b>", "c", "p"));
            Assert.Contains("type=\"password\"", Control.inputPassword("pw", "", "c", ""));
            Assert.Contains(">a &amp; b</textarea>", Control.textArea("a", "a & b", "c", ""));
            // select marks the option whose text equals the current value. CreateSelect entries
            // are value*label pairs split on the asterisk, and its output has two spaces before
            // selected.
            Assert.Contains("<option value=\"b\" selected=\"selected\">b</option>", Control.select("s", "b", new[] { "a", "b" }, "c"));
            Assert.Contains("<option value=\"2\"  selected=\"selected\">二</option>", Control.CreateSelect("s", "2", new[] { "1*一", "2*二" }, "c"));
            // An empty current value checks the first option.
            Assert.Contains("value=\"a\" checked=\"checked\">a", Control.radio("r", "", new[] { "a", "b" }, "c"));
            Assert.Contains("value=\"b\" checked=\"checked\">b", Control.radio("r", "b", new[] { "a", "b" }, "c"));
            string boxes = Control.checkbox("x", new[] { "a", "c" }, new[] { "a", "b", "c" }, "k");
            // Splitting on the checked marker and subtracting one counts how often it occurs: a
            // and c checked out of a, b, c gives 2.
            Assert.Equal(2, boxes.Split("checked=\"checked\"").Length - 1);
            // Each comma-separated path gets a preview, with a _mx suffix swapped for _ms in the
            // img src. /u/b.jpg is also carried in a hidden input named pic.
            string upload = Control.upload("pic", "/u/a_mx.jpg,/u/b.jpg", "append", "true");
            Assert.Contains("<img src=\"/u/a_ms.jpg\"", upload);
            Assert.Contains("<input type=\"hidden\" name=\"pic\" value=\"/u/b.jpg\" />", upload);
            Assert.Contains("<input type=\"file\" name=\"docfile\"", Control.uploadfile("doc", "", "append", "false"));
            // Both editor helpers render nothing.
            Assert.Equal("", Control.kindeditor("content", 1));
            Assert.Equal("", Control.kindeditorVar("content"));
        }

        [Fact]
        public void TemplateIncludesFilesFromTheWebRootsModelFolder()
        {
            string webRoot = Path.Combine(Path.GetTempPath(), "webroot_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(webRoot, "template", "pc"));
            File.WriteAllText(Path.Combine(webRoot, "template", "pc", "head.html"), "<header>站点</header>");
            // make reads the web root from this file in the application base directory and looks
            // templates up under template/<device>, here pc.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "WebRootPath.txt"), webRoot);

            // head.html is inlined and the missing none.html drops out. The News loop yields no
            // items, which leaves an empty list.
            string page = new make().indexPage("{include=\"head.html\"}<ul>{loop table=\"News\" limit=\"5\"}<li>{$v['Title']}</li>{/loop}</ul>{include=\"none.html\"}", "pc");

            Assert.Equal("<header>站点</header><ul></ul>", page);
            // List and detail pages resolve includes but leave $type and $v placeholders
            // untouched.
            Assert.Equal("<header>站点</header>{$type['ColName']}", new make().listPage("{include=\"head.html\"}{$type['ColName']}", "3", "News", "news", "1", "pc"));
            Assert.Equal("<header>站点</header>{$v['Title']}", new make().detailPage("{include=\"head.html\"}{$v['Title']}", "3", "News", "news", "pc"));
        }

        [Fact]
        public void TemplateFunctionTags()
        {
            string content = "{fun newstr(abc,def,5)}|{fun date(2024-01-02 03:04:05,'yyyy/MM/dd')}|{fun noenter(a\nb)}|"
                + "{if(equal(1,1))}same{else}other{/if}|{if(number_more_than(2,10))}more{else}less{/if}|{if(datetime_less_than(2024-01-01,2024-02-01))}before{else}after{/if}|"
                + "{if(equal(1,2))}only{/if}|{fun valbykey(7,'News','Title')}|{fun recordcount('News')}";

            // Traced: newstr keeps the first 5 characters of abc,def, giving abc,d, and noenter
            // removes the newline. number_more_than(2,10) is false, so the else branch runs. A
            // false if with no else renders nothing. valbykey renders 7 and recordcount renders 0.
            Assert.Equal("abc,d|2024/01/02|ab|same|less|before||7|0", new make().funcReplace(content));
        }

        [Fact]
        public void PageNavigationAndCookieTags()
        {
            // 45 records at 10 per page give 5 pages. On page 2, first and previous both point to
            // /news, page 1 links to /news_1, the current page is an unlinked cur anchor, and next
            // is /news_3.
            string nav = new make().getPageNav("{$first_page_url}|{$pre_page_url}|{$page_num_url}|{$next_page_url}|{$last_page_url}|{$page_count}|{$total_count}", 45, 10, 2, "news");
            Assert.Equal("/news|/news|<a href=\"/news_1\">1</a><a class=\"cur\">2</a><a href=\"/news_3\">3</a><a href=\"/news_4\">4</a><a href=\"/news_5\">5</a>|/news_3|/news_5|5|45", nav);
            // With 5 records there is a single page, so on page 1 first and previous become ###
            // instead of links.
            Assert.StartsWith("###|###|<a class=\"cur\">1</a>", new make().getPageNav("{$first_page_url}|{$pre_page_url}|{$page_num_url}", 5, 10, 1, "news"));

            var context = new DefaultHttpContext();
            // The percent-encoded cookie value is decoded before substitution, and a cookie that
            // isn't sent renders as empty.
            context.Request.Headers["Cookie"] = "UserName=%E5%BC%A0%E4%B8%89";
            Assert.Equal("<b>张三</b><i></i>", new make().Cookies(context, "<b>{$GLOBALS['Cookie']['UserName']}</b><i>{$GLOBALS['Cookie']['None']}</i>"));
        }

        [Fact]
        public void SignatureIsMd5OfSortedLowercasedParametersAndSecret()
        {
            var parameters = new Dictionary<string, string> { ["b"] = "2", ["A"] = "X" };
            static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLower();

            // Keys and values are lowercased and the keys sorted, so A=X becomes a=x and the pairs
            // join as a=x&b=2. The secret is prefixed and the result MD5-hashed as lowercase hex,
            // then hashed again with the secret appended.
            string expected = Md5(Md5("secret" + "a=x&b=2") + "secret");

            Assert.Equal(expected, new Sign().checkSign(parameters, "secret"));
            // sign returns an empty string when given the matching signature.
            Assert.Equal("", new Sign().sign(parameters, expected, "secret"));
        }

        [Fact]
        public void WeChatPayXmlRoundTripsUnderTheXmlRootAndRefusesAnotherRoot()
        {
            var model = new UniformOrderResultModel { return_code = "SUCCESS", return_msg = "两个  空格\n换行", prepay_id = "wx201410272009395522657a690389285100" };

            string xml = XmlHelper.XmlSerialize(model);
            UniformOrderResultModel back = XmlHelper.XmlDeserialize<UniformOrderResultModel>(xml);

            Assert.Contains("<return_code>SUCCESS</return_code>", xml);
            // The pattern requires an element named xml to be the root, directly after the
            // declaration.
            Assert.Matches("^<\\?xml[^>]*\\?><xml ", xml);
            Assert.Equal("wx201410272009395522657a690389285100", back.prepay_id);
            // The double space and the newline survive the round trip.
            Assert.Equal("两个  空格\n换行", back.return_msg);
            // A document whose root isn't xml fails to deserialise with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => XmlHelper.XmlDeserialize<UniformOrderResultModel>("<root><return_code>FAIL</return_code></root>"));
        }
    }
}
