/*
 * Builds HTML form controls and their page script as strings: text, password and textarea fields,
 * drop-downs, radio and checkbox groups, a K.create editor initialiser, and upload widgets driven
 * by uploadify. Every method is static and returns markup for the caller to write into a page, and
 * no state is kept between calls. Most upload methods share one layout: a file input with id
 * name+"file", a queue div "fileQueue_"+name, and a container div "div"+name. Inside the
 * container, each list item carries hidden inputs named name, and often name+"thumb", so the
 * posted form sends one value per kept file. Each upload script waits 500 ms, then adds a list
 * item through the jQuery method named by opstr whenever the upload handler returns a path.
 */
using System;
using System.Web;

namespace Library
{
    /// <summary>
    /// Stateless helper: every member is static and builds its result by string concatenation, so
    /// callers never need an instance.
    /// </summary>
    public class Control
    {
        public Control()
        {
        }
        /// <summary>
        /// Only val and placeholder pass through HttpUtility.HtmlEncode; name and classname are
        /// inserted as given and must already be valid attribute text. name fills both the name and
        /// the id attribute, so it must be unique on the page for scripts that look the element up
        /// by id.
        /// </summary>
        public static string inputText(string name, string val, string classname, string placeholder)
        {
            return "<input type=\"text\" name=\"" + name + "\" id=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(val) + "\" class=\"" + classname + "\" placeholder=\"" + HttpUtility.HtmlEncode(placeholder) + "\" />";
        }
        /// <summary>
        /// Same markup as the four-argument overload plus a maxlength attribute. maxlen is encoded
        /// but never checked to be a number, so "20" gives maxlength="20" and whatever else is
        /// passed is written as-is.
        /// </summary>
        public static string inputText(string name, string val, string classname, string placeholder, string maxlen)
        {
            return "<input type=\"text\" name=\"" + name + "\" id=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(val) + "\" class=\"" + classname + "\" placeholder=\"" + HttpUtility.HtmlEncode(placeholder) + "\" maxlength=\"" + HttpUtility.HtmlEncode(maxlen) + "\" />";
        }
        /// <summary>
        /// Unlike a browser-filled password box, the given val is emitted in the value attribute,
        /// so the field starts filled with that text; pass an empty string for a blank box.
        /// </summary>
        public static string inputPassword(string name, string val, string classname, string placeholder)
        {
            return "<input type=\"password\" name=\"" + name + "\" id=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(val) + "\" class=\"" + classname + "\" placeholder=\"" + HttpUtility.HtmlEncode(placeholder) + "\" />";
        }
        /// <summary>
        /// The encoded val becomes the element's content rather than a value attribute, which is
        /// how a textarea carries its initial text.
        /// </summary>
        public static string textArea(string name, string val, string classname, string placeholder)
        {
            return "<textarea name=\"" + name + "\" id=\"" + name + "\" class=\"" + classname + "\" placeholder=\"" + HttpUtility.HtmlEncode(placeholder) + "\">" + HttpUtility.HtmlEncode(val) + "</textarea>";
        }
        /// <summary>
        /// w and h are bare pixel numbers inserted without encoding; w "300" and h "120" give
        /// style="width:300px;height:120px;". A value that already ends in "px" would produce an
        /// invalid width.
        /// </summary>
        public static string textArea(string name, string val, string classname, string placeholder, string w, string h)
        {
            return "<textarea name=\"" + name + "\" id=\"" + name + "\" class=\"" + classname + "\" placeholder=\"" + HttpUtility.HtmlEncode(placeholder) + "\" style=\"width:" + w + "px;height:" + h + "px;\">" + HttpUtility.HtmlEncode(val) + "</textarea>";
        }
        /// <summary>
        /// Each item is "value*text": the part before the first '*' is the option value and the
        /// part after it is the shown text. Unlike select, no empty prompt option is added, so the
        /// browser preselects the first item when nothing matches val.
        /// </summary>
        public static string CreateSelect(string name, string val, string[] items, string className)
        {
            var str = "<select name=\"" + name + "\" id=\"" + name + "\" class=\"" + className + "\">";
            for (int i = 0; i < items.Length; i++)
            {
                string strI = "";
                // Plain ordinal string comparison on the value part. A null or unmatched val
                // selects nothing, and several items with the same value are all marked selected.
                if (items[i].Split('*')[0] == val)
                {
                    strI = " selected=\"selected\"";
                }
                // Index 1 must exist, so an item without '*' throws IndexOutOfRangeException. Text
                // after a second '*' is dropped: "1*Red*x" gives value "1" and text "Red". Both
                // parts are HTML-encoded.
                str += "<option value=\"" + HttpUtility.HtmlEncode(items[i].Split('*')[0]) + "\" " + strI + ">" + HttpUtility.HtmlEncode(items[i].Split('*')[1]) + "</option>";
            }
            str += "</select>";

            return str.TrimEnd();
        }
        /// <summary>
        /// Each string in selectItems is used as both the option value and the shown text. An
        /// empty-valued prompt option always comes first, so a form posted without a choice sends
        /// an empty string.
        /// </summary>
        public static string select(string name, string val, string[] selectItems, string classname)
        {
            string str = "<select name=\"" + name + "\" id=\"" + name + "\" class=\"" + classname + "\">";
            str += "<option value=\"\">请选择...</option>";
            for (int i = 0; i < selectItems.Length; i++)
            {
                string strI = "";
                // Exact, case-sensitive match; if val is null or not in the list, only the prompt
                // option is effectively chosen.
                if (selectItems[i] == val)
                {
                    strI = " selected=\"selected\"";
                }
                str += "<option value=\"" + HttpUtility.HtmlEncode(selectItems[i]) + "\"" + strI + ">" + HttpUtility.HtmlEncode(selectItems[i]) + "</option>";
            }
            str += "</select>";
            return str;
        }
        /// <summary>
        /// Builds one radio input per item, all sharing name so the browser allows a single choice.
        /// Each input is followed by its encoded text and a full-width space (U+3000) as the
        /// separator. No id is written, so the inputs cannot be addressed by id.
        /// </summary>
        public static string radio(string name, string val, string[] selectItems, string classname)
        {
            string str = "";
            // With no current value, the first item is checked so that a non-empty group always
            // posts something. Otherwise the second loop checks only the items equal to val, and
            // none if val is not in the list.
            if (string.IsNullOrEmpty(val))
            {
                for (int i = 0; i < selectItems.Length; i++)
                {
                    string strI = "";
                    if (i == 0)
                    {
                        strI = " checked=\"checked\"";
                    }
                    str += "<input type=\"radio\" name=\"" + name + "\" class=\"" + classname + "\" value=\"" + HttpUtility.HtmlEncode(selectItems[i]) + "\"" + strI + ">" + HttpUtility.HtmlEncode(selectItems[i]) + "　";
                }
            }
            else
            {
                for (int i = 0; i < selectItems.Length; i++)
                {
                    string strI = "";
                    if (selectItems[i] == val)
                    {
                        strI = " checked=\"checked\"";
                    }
                    str += "<input type=\"radio\" name=\"" + name + "\" class=\"" + classname + "\" value=\"" + HttpUtility.HtmlEncode(selectItems[i]) + "\"" + strI + ">" + HttpUtility.HtmlEncode(selectItems[i]) + "　";
                }
            }
            return str;
        }
        /// <summary>
        /// val holds the values already chosen and may match several items. A null val throws
        /// NullReferenceException at val.Length; an empty array leaves every box unchecked.
        /// </summary>
        public static string checkbox(string name, string[] val, string[] selectItems, string classname)
        {
            string str = "";
            for (int i = 0; i < selectItems.Length; i++)
            {
                string strI = "";
                // Inner scan over every chosen value; duplicates in val only set strI again, so an
                // item is never emitted twice.
                for (int j = 0; j < val.Length; j++)
                {
                    if (selectItems[i] == val[j])
                    {
                        strI = " checked=\"checked\"";
                    }
                }
                // Every box shares name, so the form posts one entry per checked box; the encoded
                // item text and a full-width space follow each input as its label.
                str += "<input type=\"checkbox\" name=\"" + name + "\" class=\"" + classname + "\" value=\"" + HttpUtility.HtmlEncode(selectItems[i]) + "\"" + strI + ">" + HttpUtility.HtmlEncode(selectItems[i]) + "　";
            }
            return str;
        }
        /// <summary>
        /// Returns a script statement, not markup: for name "content" it starts "contentedit =
        /// K.create('#content', {items : [" and targets the element whose id is name, such as one
        /// made by textArea. The variable it assigns is declared by kindeditorVar with the same
        /// name.
        /// </summary>
        public static string kindeditor(string name, int Kind)
        {
            // When MySystemLib.SystemPublicFuction.check() returns false the method returns an
            // empty string, so the page gets no editor script at all.
            if (!MySystemLib.SystemPublicFuction.check())
            {
                return "";
            }
            string str = "";
            str += name + "edit = K.create('#" + name + "', {items : [";
            // Kind 1 gives a shorter toolbar list and Kind 2 a long list that includes 'media'.
            // Any other value, including 0 or a negative number, falls to the last branch, which
            // is the Kind 2 list without 'media'.
            if (Kind == 1)
            {
                str += "'source', 'bold', 'italic', 'underline', 'strikethrough', 'link', 'unlink', 'media','image', 'multiimage', 'insertfile', 'hr', 'justifyleft', 'justifycenter', 'justifyright', 'justifyfull', 'indent', 'outdent', 'formatblock', 'fontsize', 'forecolor', 'removeformat', 'table', 'tablecell', 'clearhtml', 'quickformat', 'preview'";
            }
            else if (Kind == 2)
            {
                str += "'source', 'preview', 'undo', 'redo', 'cut', 'copy', 'paste', 'plainpaste', 'wordpaste', 'selectall', 'justifyleft', 'justifycenter', 'justifyright', 'justifyfull', 'insertorderedlist', 'insertunorderedlist', 'indent', 'outdent', 'subscript', 'superscript', 'formatblock', 'fontname', 'fontsize', 'forecolor', 'hilitecolor', 'bold', 'italic', 'underline', 'strikethrough', 'removeformat', 'image', 'multiimage','media','table', 'tablecell', 'hr', 'link', 'unlink', 'fullscreen', 'about', 'print', 'filemanager', 'baidumap', 'lineheight', 'clearhtml', 'pagebreak', 'quickformat', 'insertfile','anchor', 'yes', 'no', 'close', 'editImage', 'deleteImage', 'editFlash', 'deleteFlash', 'editMedia', 'deleteMedia', 'editLink', 'deleteLink', 'editAnchor', 'deleteAnchor','noColor', 'pleaseSelectFile', 'invalidImg', 'invalidMedia', 'invalidWidth', 'invalidHeight', 'invalidBorder', 'invalidUrl', 'invalidRows', 'invalidCols', 'invalidPadding', 'invalidSpacing', 'invalidJson', 'uploadSuccess', 'cutError', 'copyError', 'pasteError', 'ajaxLoading', 'uploadLoading', 'uploadError'";
            }
            else
            {
                str += "'source', 'preview', 'undo', 'redo', 'cut', 'copy', 'paste', 'plainpaste', 'wordpaste', 'selectall', 'justifyleft', 'justifycenter', 'justifyright', 'justifyfull', 'insertorderedlist', 'insertunorderedlist', 'indent', 'outdent', 'subscript', 'superscript', 'formatblock', 'fontname', 'fontsize', 'forecolor', 'hilitecolor', 'bold', 'italic', 'underline', 'strikethrough', 'removeformat', 'image', 'multiimage','table', 'tablecell', 'hr', 'link', 'unlink', 'fullscreen', 'about', 'print', 'filemanager', 'baidumap', 'lineheight', 'clearhtml', 'pagebreak', 'quickformat', 'insertfile','anchor', 'yes', 'no', 'close', 'editImage', 'deleteImage', 'editFlash', 'deleteFlash', 'editMedia', 'deleteMedia', 'editLink', 'deleteLink', 'editAnchor', 'deleteAnchor','noColor', 'pleaseSelectFile', 'invalidImg', 'invalidMedia', 'invalidWidth', 'invalidHeight', 'invalidBorder', 'invalidUrl', 'invalidRows', 'invalidCols', 'invalidPadding', 'invalidSpacing', 'invalidJson', 'uploadSuccess', 'cutError', 'copyError', 'pasteError', 'ajaxLoading', 'uploadLoading', 'uploadError'";
            }

            // Closes the items array and adds the shared options: a stylesheet path, the
            // file-manager JSON handler with allowFileManager true, filterMode false, and the
            // uploadJson endpoint for in-editor uploads.
            str += "],cssPath : ['/other/mybjq/plugins/code/prettify.css'],fileManagerJson : '/other/mybjq/asp.net/file_manager_json.ashx',allowFileManager : true,imageTabIndex: 1,filterMode : false,uploadJson : '/Api/PublicMethod/EditorUpload'});";
            return str;
        }
        /// <summary>
        /// Emits the matching declaration, "var contentedit;" for name "content". It is gated by
        /// the same check() call, so both methods return text or both return empty, as long as
        /// check() gives the same answer within a request.
        /// </summary>
        public static string kindeditorVar(string name)
        {
            if (!MySystemLib.SystemPublicFuction.check())
            {
                return "";
            }
            return "var " + name + "edit;";
        }
        /// <summary>
        /// Image upload with previews. pic is a comma-separated list of stored paths for files
        /// already attached; each becomes a removable list item, and the script adds one more item
        /// per finished upload.
        /// </summary>
        public static string upload(string name, string pic, string opstr,string multi)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            // Null or empty pic skips the previews. "a_mx.jpg,b_mx.jpg" yields two items. Split
            // keeps empty segments, so a trailing comma adds an item with an empty path.
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    // The preview image and the thumb field use the path with every "_mx" replaced
                    // by "_ms", while the name field keeps the original path. The delete link
                    // removes the enclosing li, and its hidden inputs go with it, so the file
                    // drops out of the next post.
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><img src=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" style=\"max-width:600px; max-height:600px;\" /><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" /></li>";
                }
            }
            str += "</div>";
            // sizeLimit is written as the expression 2 * 1024 * 1024, which JavaScript evaluates
            // to 2097152 bytes. multi is inserted as a literal and must be "true" or "false".
            // opstr must name a jQuery method such as "append", which adds to the earlier items,
            // or "html", which replaces them. onComplete collapses every "//" in the returned path
            // to "/" before building the new item.
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': ''," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '/uploadify_js/picupload.png'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.jpg;*.BMP;*.GIF;*.png;'," +
                "'fileDesc': '请选择jpg,jpeg格式'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': 105," +
                "'height': 35," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><img src=\\\"\" + data.replace(\"_mx\",\"_ms\") + \"\\\" style=\\\"max-width:600px; max-height:600px;\\\"  /><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" id=\\\"" + name + "\\\" /><input type=\\\"hidden\\\" name=\\\"" + name + "thumb\\\" value=\\\"\"+data.replace(\"_mx\",\"_ms\")+\"\\\" /></li>\");}});},500);</script>";
            return str;
        }




        /// <summary>
        /// Same layout as upload, but each kept file is shown as its path in a read-only text box
        /// instead of an image, and the picker accepts .mp4 only.
        /// </summary>
        public static string uploadMedia(string name, string pic, string opstr,string multi)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    // The text box has no name, so only the two hidden inputs are posted; the box
                    // only displays the "_ms" form of the path.
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><input type='text' value=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" style='width:1000px; ' readonly='readonly'/><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" /></li>";
                }
            }
            str += "</div>";
            // sizeLimit is 0 here, while the image widgets use 2 MB; the description text and
            // fileExt both limit the picker to mp4.
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': ''," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '/uploadify_js/picupload.png'," +
                "'sizeLimit':0 ," +
                "'fileExt': '*.mp4;'," +
                "'fileDesc': '请选择mp4格式'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': 105," +
                "'height': 35," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><input type='text' value=\" + data.replace(\"_mx\",\"_ms\") + \" style='width:1000px;' readonly='readonly' /><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /><input type=\\\"hidden\\\" name=\\\"" + name + "thumb\\\" value=\\\"\"+data.replace(\"_mx\",\"_ms\")+\"\\\" /></li>\");}});},500);</script>";
            return str;
        }
        /// <summary>
        /// Image upload with a configurable button. Previews carry no size cap, and the picker
        /// accepts .jpg only. Null or empty btnpath, btnwidth and btnheight fall back to the
        /// default button image, 105 and 35.
        /// </summary>
        public static string uploadpic(string name, string pic, string opstr, string multi, string btnpath, string btnwidth, string btnheight)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><img src=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" /><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" /></li>";
                }
            }
            str += "</div>";
            // The defaults must be applied before the script is built, because btnwidth and
            // btnheight go into it unquoted as JavaScript numbers; an empty string would leave
            // "'width': ," and break the whole object literal.
            if (string.IsNullOrEmpty(btnpath))
            {
                btnpath = "/uploadify_js/picupload.png";
            }
            if (string.IsNullOrEmpty(btnwidth))
            {
                btnwidth = "105";
            }
            if (string.IsNullOrEmpty(btnheight))
            {
                btnheight = "35";
            }
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': ''," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '" + btnpath + "'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.jpg;'," +
                "'fileDesc': '请选择jpg,jpeg格式'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': " + btnwidth + "," +
                "'height': " + btnheight + "," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><img src=\\\"\" + data.replace(\"_mx\",\"_ms\") + \"\\\" /><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /><input type=\\\"hidden\\\" name=\\\"" + name + "thumb\\\" value=\\\"\"+data.replace(\"_mx\",\"_ms\")+\"\\\" /></li>\");}});},500);</script>";
            return str;
        }
        /// <summary>
        /// Same as the seven-argument uploadpic, but it also sends a folder value built from
        /// picwidth and picheight: "200" and "150" give 'cut_200_150'. Both are inserted without
        /// checks, so they should be plain numbers.
        /// </summary>
        public static string uploadpic(string name, string pic, string opstr, string multi, string btnpath, string btnwidth, string btnheight, string picwidth, string picheight)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><img src=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" /><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n].Replace("_mx", "_ms")) + "\" /></li>";
                }
            }
            str += "</div>";

            if (string.IsNullOrEmpty(btnpath))
            {
                btnpath = "/uploadify_js/picupload.png";
            }
            if (string.IsNullOrEmpty(btnwidth))
            {
                btnwidth = "105";
            }
            if (string.IsNullOrEmpty(btnheight))
            {
                btnheight = "35";
            }
            // Only the folder entry differs from the seven-argument overload; the upload handler
            // receives it with each file.
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': 'cut_" + picwidth + "_" + picheight + "'," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '" + btnpath + "'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.jpg;'," +
                "'fileDesc': '请选择jpg,jpeg格式'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': " + btnwidth + "," +
                "'height': " + btnheight + "," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><img src=\\\"\" + data.replace(\"_mx\",\"_ms\") + \"\\\" /><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /><input type=\\\"hidden\\\" name=\\\"" + name + "thumb\\\" value=\\\"\"+data.replace(\"_mx\",\"_ms\")+\"\\\" /></li>\");}});},500);</script>";
            return str;
        }
        /// <summary>
        /// Mixed file upload: existing entries from pic are always shown as 50×45 images with a
        /// thumb field equal to the original path. "_mx" is not replaced, whatever the file type.
        /// </summary>
        public static string upload(string name, string pic, string opstr, string multi, string btnpath)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><img src=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" width=50 height=45 /><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /></li>";
                }
            }
            str += "</div>";
            // Only the button image can be changed here; width and height stay 105 and 35.
            if (string.IsNullOrEmpty(btnpath))
            {
                btnpath = "/uploadify_js/picupload.png";
            }
            // The picker allows images and .doc, .xls, .ppt and .txt files up to 2097152 bytes.
            // onComplete picks the item form by case-sensitive substring tests on the returned
            // path. A path containing ".jp" (matching .jpg and .jpeg), ".gif" or ".bmp" gets an
            // image item with a thumb field. Any other path gets a download link and no thumb
            // field, so name+"thumb" can post fewer values than name.
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': 'file'," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '" + btnpath + "'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.jpg;*.gif;*.bmp;*.doc;*.xls;*.ppt;*.txt;'," +
                "'fileDesc': '请选择文件'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': 105," +
                "'height': 35," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");if(data.indexOf('.jp')>-1||data.indexOf('.gif')>-1||data.indexOf('.bmp')>-1){$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><img src=\\\"\" + data + \"\\\" width=50 height=45 /><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /><input type=\\\"hidden\\\" name=\\\"" + name + "thumb\\\" value=\\\"\"+data+\"\\\" /></li>\");}else{$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><a href=\\\"\" + data + \"\\\">下载附件</a><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /></li>\");}}});},500);</script>";
            return str;
        }
        /// <summary>
        /// Same as the five-argument upload, plus btnwidth and btnheight, which default to 105 and
        /// 35 when null or empty.
        /// </summary>
        public static string upload(string name, string pic, string opstr, string multi, string btnpath, string btnwidth, string btnheight)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><img src=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" width=50 height=45 /><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /></li>";
                }
            }
            str += "</div>";
            // Defaults must be set before building the script, for the same reason as in
            // uploadpic: width and height are emitted as bare numbers.
            if (string.IsNullOrEmpty(btnpath))
            {
                btnpath = "/uploadify_js/picupload.png";
            }
            if (string.IsNullOrEmpty(btnwidth))
            {
                btnwidth = "105";
            }
            if (string.IsNullOrEmpty(btnheight))
            {
                btnheight = "35";
            }
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': 'file'," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '" + btnpath + "'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.jpg;*.gif;*.bmp;*.doc;*.xls;*.ppt;*.txt;'," +
                "'fileDesc': '请选择文件'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': " + btnwidth + "," +
                "'height': " + btnheight + "," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");if(data.indexOf('.jp')>-1||data.indexOf('.gif')>-1||data.indexOf('.bmp')>-1){$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><img src=\\\"\" + data + \"\\\" width=50 height=45 /><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /><input type=\\\"hidden\\\" name=\\\"" + name + "thumb\\\" value=\\\"\"+data+\"\\\" /></li>\");}else{$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><a href=\\\"\" + data + \"\\\">下载附件</a><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /></li>\");}}});},500);</script>";
            return str;
        }
        /// <summary>
        /// Document and archive upload: every entry, existing or new, is shown as a download link
        /// rather than an image. The picker accepts .doc, .xls, .docx, .xlsx, .txt, .rar, .zip and
        /// .7z up to 2097152 bytes.
        /// </summary>
        public static string uploadfile(string name, string pic, string opstr, string multi)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><div id=\"fileQueue_" + name + "\"></div><div id=\"div" + name + "\">";
            if (pic != string.Empty && pic != null)
            {
                string[] Piclist = pic.Split(',');
                for (int n = 0; n < Piclist.Length; n++)
                {
                    // Entries rendered from pic carry both a name and a name+"thumb" hidden field,
                    // both set to the original path.
                    str += "<li style=\"float:left; padding:5px; list-style:none;\"><a href=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\">下载附件</a><br><a href=\"javascript:void(0);\" onclick=\"$(this).parent().remove()\">删除</a><input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /><input type=\"hidden\" name=\"" + name + "thumb\" value=\"" + HttpUtility.HtmlEncode(Piclist[n]) + "\" /></li>";
                }
            }
            str += "</div>";
            // Items added after an upload carry only the name field, plus an id equal to name, and
            // have no thumb field.
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': 'file'," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '/uploadify_js/picupload.png'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.doc;*.xls;*.docx;*.xlsx;*.txt;*.rar;*.zip;*.7z;'," +
                "'fileDesc': '请选择doc,xls,txt,rar,zip,7z格式'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': 105," +
                "'height': 35," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");$(\"#div" + name + "\")." + opstr + "(\"<li style=\\\"float:left; padding:5px; list-style:none;\\\"><a href=\\\"\" + data + \"\\\">下载附件</a><br><a href=\\\"javascript:void(0);\\\" onclick=\\\"$(this).parent().remove()\\\">删除</a><input type=\\\"hidden\\\" name=\\\"" + name + "\\\" id=\\\"" + name + "\\\" value=\\\"\"+data+\"\\\" /></li>\");}});},500);</script>";
            return str;
        }

        /// <summary>
        /// Single-image picker that keeps no list: after each upload it points the src of the
        /// element whose id is head at the returned path. The page must already contain that
        /// element, usually an img.
        /// </summary>
        public static string uphead(string name, string pic, string opstr, string multi, string head)
        {
            string str = "";
            str += "<input type=\"file\" name=\"" + name + "file\" id=\"" + name + "file\" /><input type=\"hidden\" name = \"name\" id=\"id\" />";
            // onComplete wraps data in double quotes, then removes the first two double quotes it
            // finds. For "/up/a.jpg" this gives back "/up/a.jpg" unchanged; if data itself
            // contains a double quote, that one is removed and the trailing quote stays.
            str += "<script type=\"text/javascript\">" +
                "setTimeout(function(){$(\"#" + name + "file\").uploadify({'uploader': '/uploadify_js/uploadify.swf'," +
                "'script': '/uploadify_js/UploadHandler1.ashx'," +
                "'cancelImg': '/uploadify_js/cancel.png'," +
                "'folder': ''," +
                "'queueID': 'fileQueue_" + name + "'," +
                "'buttonImg': '/uploadify_js/picupload.png'," +
                "'sizeLimit': 2 * 1024 * 1024," +
                "'fileExt': '*.jpg;'," +
                "'fileDesc': '请选择jpg,jpeg格式'," +
                "'auto': true," +
                "'wmode': 'transparent'," +
                "'width': 105," +
                "'height': 35," +
                "'multi': " + multi + "," +
                "'onComplete': function (e, q, f, data, d) {data=data.replace(/\\/\\//g,\"/\");var datas = (\"\\\"\"+data+\"\\\"\").replace('\"',\"\").replace('\"',\"\"); $(\"#" + head + "\").attr(\"src\",datas);}});},500);</script>";
            return str;
        }
    }
}
