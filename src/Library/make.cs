/*
 * Renders page templates into HTML by replacing brace-delimited tags with values from the
 * database, read through dbconn, and with cookie values. The page methods listPage, listPage2 and
 * detailPage first splice include files and custom tags and fill the placeholders of the current
 * column or record. They then hand the text to indexPage, which expands loop blocks, repeats
 * itself once for loopsub blocks, then runs dicLoop and finally funcReplace. Because function tags
 * are resolved last, their arguments can be values that earlier steps have already written into
 * the text. The class keeps no fields; the only shared state is the SystemSet table, which
 * getSystemSet keeps in the dbconn cache for twenty minutes.
 */
using System;
using Microsoft.AspNetCore.Http;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Library
{
    /// <summary>
    /// Has no instance state, so one object can render any number of templates. Each rendering
    /// method takes a string and returns a new one. Every string Replace it makes changes all
    /// occurrences of a placeholder at once.
    /// </summary>
    public class make
    {
        /// <summary>
        /// 程序信息替换
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string programInfo(string Content)
        {
            // Goes through the cached settings table, so a change to SystemSet shows up here only
            // after the cache entry made by getSystemSet expires.
            DataTable dtsys = getSystemSet();
            if (dtsys.Rows.Count > 0)
            {
                DataRow dr = dtsys.Rows[0];
                // Every column of the first settings row becomes a tag: a column named Title would
                // fill {$GLOBALS['S']['Title']}. Rows after the first are ignored.
                foreach (DataColumn dc in dtsys.Columns)
                {
                    // Replace is exact and case-sensitive, so the tag text in a template must
                    // match the column name's spelling and case.
                    Content = Content.Replace("{$GLOBALS['S']['" + dc.ColumnName + "']}", dr[dc.ColumnName].ToString());
                }

                // The two date tags are replaced only when a settings row exists; with an empty
                // SystemSet table they stay in the output unchanged. Both use the server's local
                // clock.
                Content = Content.Replace("{$GLOBALS['S']['CurrentDate']}", DateTime.Now.ToString("yyyy-MM-dd"));
                Content = Content.Replace("{$GLOBALS['S']['CurrentDatetime']}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return Content;
        }

        /// <summary>
        /// 自定义标签
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string CustomTag(string Content)
        {
            // Each row's Tags value names a tag and Contents is its replacement. If two rows share
            // a Tags value, the earlier row wins, because its Replace has already removed every
            // occurrence before the later row is tried.
            DataTable dt = dbconn.dtable("select Tags,Contents from CustomTagSet");
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Content = Content.Replace("{$GLOBALS['Custom']['" + dr["Tags"] + "']}", dr["Contents"].ToString());
                }
            }
            return Content;
        }

        /// <summary>
        /// cookies读取替换
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string Cookies(HttpContext context, string Content)
        {
            // The lazy .*? stops at the first closing quote-bracket-brace, so adjacent cookie tags
            // are matched separately. The cookie name is the text between the inner quotes:
            // {$GLOBALS['Cookie']['uid']} reads the cookie uid.
            MatchCollection mcs = Regex.Matches(Content, @"{\$GLOBALS\['Cookie'\]\['.*?'\]}");
            foreach (Match m in mcs)
            {
                string key2 = m.Value;
                // Stripping the fixed prefix and suffix leaves only the cookie name.
                string cname = key2.Replace("{$GLOBALS['Cookie']['", "").Replace("']}", "");
                // The value that function.GetCookieNoDES returns is URL-decoded before insertion.
                // Replace removes every copy of the tag, so when a cookie tag appears twice, the
                // later duplicate match finds nothing left to replace.
                Content = Content.Replace(key2, System.Web.HttpUtility.UrlDecode(function.GetCookieNoDES(context, cname)));
            }
            Content = Regex.Replace(Content, "{$GLOBALS['Cookie']['.*?']}", "");
            return Content;
        }

        /// <summary>
        /// 首页php标签
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="Model">模型名称</param>
        /// <returns></returns>
        public string indexPage(string Content, string Model = "", bool isProgramInfo = true, string TagUrl = "")
        {
            // The recursive loopsub pass passes false, so this method handles includes, settings
            // and custom tags only once per page. Callers that already ran includeReplace and
            // CustomTag still pass true. Those steps then run again here and expand any include
            // tag that a previously included file brought in.
            if (isProgramInfo)
            {
                Content = includeReplace(Content, Model);
                Content = programInfo(Content);
                Content = CustomTag(Content);
           }
            // Matches are found once, on the text as it stands now. Each {loop ...} is paired with
            // the nearest following {/loop}, so a loop body cannot hold another {loop}. Nesting is
            // written as {loopsub} and expanded in the second pass near the end of this method.
            MatchCollection mcs = Regex.Matches(Content, @"{loop.*?}[\s\S]*?{/loop}");
            foreach (Match m in mcs)
            {
                string loopst = m.Value;
                // datast is the opening tag with its attributes. loop is the whole block with that
                // tag removed, still ending in {/loop}, which is cut off below.
                Match datatag = Regex.Match(loopst, @"{loop.*?}");
                if (datatag.Success)
                {
                    string datast = datatag.Value;
                    string loop = loopst.Replace(datast, "");
                    // showname is the placeholder prefix: v unless an as attribute is given. With
                    // as="item" the body uses {$item['Title']} and similar tags.
                    string showname = "v";
                    Match asex = Regex.Match(datast, "as=\".*?\"");
                    if (asex.Success)
                    {
                        showname = asex.Value.Replace("as=\"", "");
                        showname = showname.Replace("\"", "");
                    }
                    // Defaults apply when the tag omits an attribute: ten rows, newest Id first,
                    // starting at row one. endlimit 6 is overwritten whenever limit is non-empty,
                    // and limit is non-empty by default.
                    string table = "";
                    string tid = "";
                    string notin = "";
                    string imageex = "";
                    string keywordsex = "";
                    string pid = "";
                    string cid = "";
                    string limit = "10";
                    string orderby = "Id desc";
                    string startlimit = "1";
                    string endlimit = "6";
                    string subarticle = "";
                    string condition = "";
                    // LastIndexOf finds the one closing tag at the end of the match, so the
                    // Substring leaves only the body.
                    int start = loop.LastIndexOf("{/loop}");
                    loop = loop.Substring(0, start);
                    // Each attribute value is the text between name=" and the next double quote,
                    // so a value cannot contain a double quote.
                    Match tableex = Regex.Match(datast, "table=\".*?\"");
                    if (tableex.Success)
                    {
                        table = tableex.Value.Replace("table=\"", "");
                        table = table.Replace("\"", "");
                    }
                    // tid is a column Id; it is used in the subqueries below exactly as written in
                    // the template.
                    Match tidex = Regex.Match(datast, "tid=\".*?\"");
                    if (tidex.Success)
                    {
                        tid = tidex.Value.Replace("tid=\"", "");
                        tid = tid.Replace("\"", "");
                    }
                    Match notinex = Regex.Match(datast, "notin=\".*?\"");
                    if (notinex.Success)
                    {
                        notin = notinex.Value.Replace("notin=\"", "");
                        notin = notin.Replace("\"", "");
                    }
                    Match Colex;
                    // pid and cid are read only when the table is Col; for every other table they
                    // stay empty.
                    if(table=="Col")
                    {
                        Match pidex = Regex.Match(datast, "pid=\".*?\"");
                        if (pidex.Success)
                        {
                            pid = pidex.Value.Replace("pid=\"", "");
                            pid = pid.Replace("\"", "");
                        }
                        Match cidex = Regex.Match(datast, "cid=\".*?\"");
                        if (cidex.Success)
                        {
                            cid = cidex.Value.Replace("cid=\"", "");
                            cid = cid.Replace("\"", "");
                        }
                    }

                    Colex = Regex.Match(datast, "image=\".*?\"");
                    if (Colex.Success)
                    {
                        imageex = Colex.Value.Replace("image=\"", "");
                        imageex = imageex.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "keywords=\".*?\"");
                    if (Colex.Success)
                    {
                        keywordsex = Colex.Value.Replace("keywords=\"", "");
                        keywordsex = keywordsex.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "limit=\".*?\"");
                    if (Colex.Success)
                    {
                        limit = Colex.Value.Replace("limit=\"", "");
                        limit = limit.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "start=\".*?\"");
                    if (Colex.Success)
                    {
                        startlimit = Colex.Value.Replace("start=\"", "");
                        startlimit = startlimit.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "subarticle=\".*?\"");
                    if (Colex.Success)
                    {
                        subarticle = Colex.Value.Replace("subarticle=\"", "");
                        subarticle = subarticle.Replace("\"", "");
                    }
                    // A default desc direction is added only to a single term with no direction.
                    // orderby="Sort" becomes "Sort desc", while "Sort asc" or "Sort,Id" are kept
                    // as written.
                    Colex = Regex.Match(datast, "orderby=\".*?\"");
                    if (Colex.Success)
                    {
                        orderby = Colex.Value.Replace("orderby=\"", "");
                        orderby = orderby.Replace("\"", "");
                        if (!orderby.Contains(",") && !orderby.Contains("asc") && !orderby.Contains("desc"))
                        {
                            orderby = orderby + " desc";
                        }
                    }
                    // In condition, & stands for and and | for or. condition="Hot=1&Top=1|New=1"
                    // appends " and Hot=1 and Top=1 or New=1". No parentheses are added around it.
                    Colex = Regex.Match(datast, "condition=\".*?\"");
                    if (Colex.Success)
                    {
                        string condv = Colex.Value.Replace("condition=\"", "");
                        condv = condv.Replace("\"", "");
                        if (!string.IsNullOrEmpty(condv))
                        {
                            condv = condv.Replace("&", " and ");
                            condv = condv.Replace("|", " or ");
                            condition += " and " + condv;
                        }
                    }
                    // listdic collects the template fields to fill from each row. fields is the
                    // select list: Id, plus the key, link and path columns that the URL step needs
                    // for each known table.
                    List<string> listdic = new List<string>();
                    string fields = "Id";
                    if (table == "Articles")
                    {
                        fields = fields + ",ColId,Url";
                    }
                    if(table=="Products")
                    {
                        fields = fields + ",ColId,LinkUrl as Url";
                    }
                    if(table=="Col")
                    {
                        fields = fields + ",ColId,Url,ColEnNav";
                    }
                    // Each {$showname['X']} in the body adds X to the select list once. Url, num
                    // and CName are filled without a column of that name, and ext.* names come
                    // from ColFieldsForValue, so these are skipped. Wrapping fields in commas
                    // makes the duplicate test match whole names: with Id,ColId,Url selected, a
                    // Title placeholder used twice is added only on its first appearance.
                    MatchCollection mcs1 = Regex.Matches(loop, @"{\$" + showname + @"\['.*?'\]}");
                    foreach (Match m1 in mcs1)
                    {
                        string fv = m1.Value.Replace("{$" + showname + "['", "");
                        fv = fv.Replace("']}", "");
                        string newfields = "," + fields + ",";
                        if(fv!="Url" && fv !="num" && fv != "CName" && !newfields.Contains("," + fv + ",") && !fv.ToLower().StartsWith("ext."))
                        {
                            listdic.Add(fv);
                            fields = fields + "," + fv;
                        }
                    }
                    // limit="N" takes N rows starting at the start attribute's row. limit="S,N"
                    // sets both values and overrides start. For example, limit="3,5" gives
                    // startlimit 3 and endlimit 5, which becomes limit 2,5 below: five rows
                    // starting with the third.
                    if (!string.IsNullOrEmpty(limit))
                    {
                        if (limit.Contains(","))
                        {
                            string[] limitarr = limit.Split(',');
                            startlimit = limitarr[0];
                            endlimit = limitarr[1];
                        }
                        else
                        {
                            endlimit = limit;
                        }
                    }
                    // Column filters apply only to these four tables; any other table gets just
                    // the Status filter added further down.
                    if (table == "Articles" || table == "Products" || table == "Advertisment" || table == "Col")
                    {
                        //只含有tid，栏目id不为空，调用栏目
                        if (!string.IsNullOrEmpty(tid) && table != "Col")
                        {
                            // ColId holds a path in which each level adds three characters, so
                            // descendant columns share their ancestor's ColId as a prefix. With
                            // subarticle="1" the list takes records of column tid and all its
                            // descendants through a LIKE prefix match. Otherwise it takes only
                            // records whose ColId equals that column's ColId.
                            if (subarticle == "1")
                            {
                                condition += " and ColId in (select ColId from Col where ColId like concat((select ColId from Col where Id=" + tid + "),'%'))";
                            }
                            else
                            {
                                condition += " and ColId=(select ColId from Col where Id=" + tid + ")";
                            }
                        }
                        else if (subarticle == "1")
                        {
                            // This branch is reached for the Col table, or for other tables with
                            // no tid. With subarticle="1" it keeps only rows that have at least
                            // one descendant column, found by a subquery that looks for a
                            // different, longer ColId with the row's ColId as prefix.
                            condition += @" and (select Id from Col c where c.ColId like concat(Col.ColId, '%') and c.ColId<>Col.ColId limit 1) is not null";
                        }
                        else if (!string.IsNullOrEmpty(tid))
                        {
                            // This branch is reached for Col with tid but without subarticle: it
                            // selects the single column whose ColId equals that of Id tid.
                            condition += " and ColId=(select ColId from Col where Id=" + tid + ")";
                        }
                        // notin lists column Ids to exclude, each together with all its
                        // descendants, at one query per Id. The ColIds found are joined into ColId
                        // not in ('', ...). The leading empty string keeps the list valid when no
                        // ColIds are found.
                        if (!string.IsNullOrEmpty(notin) && table != "Col")
                        {
                            string colids = "";
                            string[] notinarr = notin.Split(',');
                            foreach (string id in notinarr)
                            {
                                DataTable tempdt = dbconn.dtable("select ColId from Col where ColId like concat((select ColId from Col where Id=" + id + "),'%')");
                                foreach (DataRow tempdr in tempdt.Rows)
                                {
                                    colids = colids + ",'" + tempdr["ColId"] + "'";
                                }
                            }
                            condition = condition + @" and ColId not in (''" + colids + ")";
                        }
                    }
                    // Every table is limited to rows with Status=1. For Col, pid="0" picks the top
                    // level (ColIds six characters long). Any other pid picks the direct children
                    // of that column: ColIds with its prefix and exactly three more characters.
                    if (table == "Col")
                    {
                        condition += " and Status=1";
                        if (!string.IsNullOrEmpty(pid))
                        {
                            if (pid == "0")
                            {
                                condition += " and ColId in (select ColId from Col where length(ColId)=6)";
                            }
                            else
                            {
                                condition += " and ColId like concat((select ColId from Col where Id=" + pid + "),'%') and length(ColId)=length((select ColId from Col where Id=" + pid + "))+3";
                            }
                        }
                    }
                    else
                    {
                        condition += " and Status=1";
                    }
                    // The Status filter is always appended, so condition is never empty here. The
                    // leading 1=1 lets every collected clause start with " and ".
                    if (!string.IsNullOrEmpty(condition))
                    {
                        condition = "where 1=1" + condition;
                    }
                    fields = fields.Trim(',');
                    // LIMIT with one number returns that many rows; with two numbers it skips the
                    // first count and returns the second. start is one-based: start="4" with limit
                    // 10 gives limit 3,10, rows four to thirteen. start of 1 or less keeps the
                    // single-number form. A non-numeric start makes int.Parse throw.
                    string strsql = "select " + fields + " from " + table + " " + condition + " order by " + orderby + " limit " + endlimit;
                    if (int.Parse(startlimit) > 1)
                    {
                        int startcount = int.Parse(startlimit) - 1;
                        strsql = "select " + fields + " from " + table + " " + condition + " order by " + orderby + " limit " + startcount + "," + endlimit;
                    }
                    // One query per loop block. Each row adds one ext-field query, and a record
                    // with an empty URL adds one column lookup.
                    DataTable newdt = dbconn.dtable(strsql);
                    string strinnerhtml = "";
                    int newdtcount = 0;
                    Dictionary<string, string> colnamedic = new Dictionary<string, string>();
                    DataTable COldt = dbconn.dtable("select Id,ColName from Col");
                    foreach (DataRow dr in COldt.Rows)
                    {
                        colnamedic.Add(dr["Id"].ToString(), dr["ColName"].ToString());
                    }
                    // Each result row renders its own copy of the body. The copies are
                    // concatenated in query order and replace the whole loop block, so an empty
                    // result removes the block from the page.
                    foreach (DataRow dr in newdt.Rows)
                    {
                        newdtcount++;
                        string innerhtml = loop;
                        if (table == "Articles" || table == "Products" || table=="Col")
                        {
                            innerhtml = innerhtml.Replace("{$" + showname + "['ColId']}", dr["ColId"].ToString());
                        }
                        innerhtml = innerhtml.Replace("{$" + showname + "['Id']}", dr["Id"].ToString());
                        // num is the one-based position of the row in this loop's output, not its
                        // position in the table.
                        innerhtml = innerhtml.Replace("{$" + showname + "['num']}", newdtcount.ToString());
                        if (table == "Articles" || table == "Products" || table == "Col")
                        {
                            // Url comes from the Url column, or from LinkUrl through its alias for
                            // Products. When it is empty, a path is built on TagUrl: a column gets
                            // TagUrl/ColEnNav, a record gets TagUrl/ColEnNav-of-its-column/Id. For
                            // example, TagUrl "/en", ColEnNav "news" and Id 12 give /en/news/12.
                            // The record's column must exist, as Rows[0] is read without a count
                            // check.
                            string temstr = dr["Url"].ToString();
                            if (string.IsNullOrEmpty(temstr))
                            {
                                if (table == "Col")
                                {
                                    temstr = TagUrl + "/" + dr["ColEnNav"].ToString();
                                }
                                else
                                {
                                    DataTable ColEnNavdt = dbconn.dtable("select ColEnNav from Col where ColId='" + dr["ColId"].ToString() + "'");
                                    temstr = TagUrl + "/" + ColEnNavdt.Rows[0]["ColEnNav"].ToString() + "/" + dr["Id"].ToString();
                                }
                            }
                            innerhtml = innerhtml.Replace("{$" + showname + "['Url']}", temstr);
                        }
                        else
                        {
                            // Tables other than Articles, Products and Col render Url as an empty
                            // string.
                            innerhtml = innerhtml.Replace("{$" + showname + "['Url']}", "");
                        }
                        // Each template field is filled from its own column. CreateDate is
                        // reformatted to yyyy-MM-dd HH:mm:ss, which needs a value that
                        // DateTime.Parse accepts.
                        foreach (string s in listdic)
                        {
                            string tempstr = dr[s].ToString();
                            if (s == "CreateDate")
                            {
                                tempstr = DateTime.Parse(tempstr).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            // A paired tag {$v['Pics']}...{/$v['Pics']} repeats its inner text
                            // once per picture. The value is split at #cut# into a |-separated
                            // path list and a |-separated caption list. "a.jpg|b.jpg#cut#A|B"
                            // renders the inner text twice: first with a.jpg, A and index 1, then
                            // with b.jpg, B and 2. The value must contain #cut# and at least as
                            // many captions as paths, or the indexing throws. An empty value
                            // removes the pair.
                            MatchCollection mcs2 = Regex.Matches(innerhtml, @"{\$" + showname + "\\['" + s + @"'\]}[\s\S]*?{/\$" + showname + "\\['" + s + @"'\]}");
                            foreach (Match m2 in mcs2)
                            {
                                string temv = m2.Value;
                                string temvalue = temv.Replace("{$" + showname + "['" + s + "']}", "").Replace("{/$" + showname + "['" + s + "']}", "");
                                string addvalue = "";
                                if (!string.IsNullOrEmpty(tempstr))
                                {
                                    string[] pics = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[0].Split('|');
                                    string[] picTexts = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[1].Split('|');
                                    for (int i = 0; i < pics.Length; i++)
                                    {
                                        int inx = i + 1;
                                        addvalue = addvalue + temvalue.Replace("$PicPath$", pics[i]).Replace("$PicText$", picTexts[i]).Replace("$index$", inx.ToString());
                                    }
                                }
                                innerhtml = innerhtml.Replace(temv, addvalue);
                            }
                            // Single placeholders are filled after the paired ones. Replacing them
                            // first would also rewrite the opening tag of a pair, and that pair
                            // would no longer match.
                            innerhtml = innerhtml.Replace("{$" + showname + "['" + s + "']}", tempstr);
                        }
                        // PlatId selects the record kind in ColFieldsForValue: 1 for Articles, 2
                        // for Products, 0 for any other table. DataId is the row's Id.
                        string datatype = "0";
                        if (table == "Articles")
                        {
                            datatype = "1";
                        }
                        if (table == "Products")
                        {
                            datatype = "2";
                        }
                        DataTable extdt = dbconn.dtable(@"select QueryCount,IntValue,NumberValue,TextAreaValue,TextValue,SeoTitle from ColFieldsForValue where PlatId=" + datatype + " and DataId=" + dr["Id"] + " order by Id desc");
                        // QueryCount chooses the column that holds the value: 1 IntValue, 2
                        // NumberValue, 3 TextAreaValue, 4 TextValue; any other code gives an empty
                        // string. SeoTitle names the field, so a row with SeoTitle Color fills
                        // {$v['ext.Color']}. Rows come newest Id first and the first Replace
                        // removes the placeholder, so on duplicate names the highest Id wins.
                        foreach (DataRow tempdr in extdt.Rows)
                        {
                            string qc = tempdr["QueryCount"].ToString();
                            string temvalue = "";
                            if (qc == "1")
                            {
                                temvalue = tempdr["IntValue"].ToString();
                            }
                            else if (qc == "2")
                            {
                                temvalue = tempdr["NumberValue"].ToString();
                            }
                            else if (qc == "3")
                            {
                                temvalue = tempdr["TextAreaValue"].ToString();
                            }
                            else if (qc == "4")
                            {
                                temvalue = tempdr["TextValue"].ToString();
                            }
                            innerhtml = innerhtml.Replace("{$" + showname + "['ext." + tempdr["SeoTitle"] + "']}", temvalue);
                        }
                        // Any ext placeholder with no stored value is removed rather than left in
                        // the output.
                        innerhtml = Regex.Replace(innerhtml, "{\\$" + showname + @"\['ext\..*?'\]}", "");
                        strinnerhtml = strinnerhtml + innerhtml;
                    }
                    // Content.Replace swaps every identical copy of this block. When two loop
                    // blocks are identical, both get the first match's output, and the later match
                    // finds nothing left to replace.
                    Content = Content.Replace(m.Value, strinnerhtml);
                }
            }
            // Loop bodies have been copied per row by now, so a loopsub inside a loop body exists
            // once per outer row. Placeholders in it that use the outer loop's as name were filled
            // from the outer row; those with a different as name survive for this pass. Renaming
            // loopsub to loop and recursing expands them with the same rules, skipping includes,
            // settings and custom tags.
            if (Regex.Match(Content, @"{loopsub.*?}[\s\S]*?{/loopsub}").Success)
            {
                Content = Content.Replace("{loopsub", "{loop");
                Content = Content.Replace("{/loopsub", "{/loop");
                Content = indexPage(Content, Model, false, TagUrl);
            }
            // dicLoop runs after all loop passes and funcReplace runs last, so function tags can
            // use values written by either loop kind. A {$type['ColId']} still present, as on
            // pages with no current column, is blanked.
            Content = dicLoop(Content, TagUrl);
            Content = funcReplace(Content);
            Content = Content.Replace("{$type['ColId']}", "");
            return Content;
        }

        /// <summary>
        /// dicloop循环替换
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="TagUrl"></param>
        /// <returns></returns>
        string dicLoop(string Content, string TagUrl = "")
        {
            // Expands {dicloop ...} blocks with the same attribute syntax, LIMIT arithmetic and
            // picture pairs as indexPage, but with fewer rules: no Status, column or notin
            // filters, no ext fields and no $index$ in picture pairs.
            MatchCollection mcs = Regex.Matches(Content, @"{dicloop.*?}[\s\S]*?{/dicloop}");
            foreach (Match m in mcs)
            {
                string loopst = m.Value;
                Match datatag = Regex.Match(loopst, @"{dicloop.*?}");
                if (datatag.Success)
                {
                    string datast = datatag.Value;
                    // The body is the whole block minus the opening tag; its closing {/dicloop} is
                    // cut off a few lines below.
                    string loop = loopst.Replace(datast, "");

                    string showname = "v";
                    Match asex = Regex.Match(datast, "as=\".*?\"");
                    if (asex.Success)
                    {
                        showname = asex.Value.Replace("as=\"", "");
                        showname = showname.Replace("\"", "");
                    }
                    string table = "";

                    string keywordsex = "";
                    string limit = "10";
                    // Unlike indexPage there is no default order, so the order clause comes only
                    // from an orderby attribute.
                    string orderby = "";
                    string startlimit = "1";
                    string endlimit = "6";

                    string condition = "";
                    int start = loop.LastIndexOf("{/dicloop}");
                    loop = loop.Substring(0, start);
                    Match tableex = Regex.Match(datast, "table=\".*?\"");
                    if (tableex.Success)
                    {
                        table = tableex.Value.Replace("table=\"", "");
                        table = table.Replace("\"", "");
                    }

                    Match Colex = Regex.Match(datast, "keywords=\".*?\"");
                    if (Colex.Success)
                    {
                        keywordsex = Colex.Value.Replace("keywords=\"", "");
                        keywordsex = keywordsex.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "limit=\".*?\"");
                    if (Colex.Success)
                    {
                        limit = Colex.Value.Replace("limit=\"", "");
                        limit = limit.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "start=\".*?\"");
                    if (Colex.Success)
                    {
                        startlimit = Colex.Value.Replace("start=\"", "");
                        startlimit = startlimit.Replace("\"", "");
                    }
                    Colex = Regex.Match(datast, "orderby=\".*?\"");
                    if (Colex.Success)
                    {
                        orderby = Colex.Value.Replace("orderby=\"", "");
                        orderby = orderby.Replace("\"", "");
                        // A single term gets a default desc direction, as in indexPage: "Sort"
                        // becomes "Sort desc".
                        if (!orderby.Contains(",") && !orderby.Contains("asc") && !orderby.Contains("desc"))
                        {
                            orderby = orderby + " desc";
                        }
                    }
                    Colex = Regex.Match(datast, "condition=\".*?\"");
                    if (Colex.Success)
                    {
                        string condv = Colex.Value.Replace("condition=\"", "");
                        condv = condv.Replace("\"", "");
                        if (!string.IsNullOrEmpty(condv))
                        {
                            condv = condv.Replace("&", " and ");
                            condv = condv.Replace("|", " or ");
                            condition += " and " + condv;
                        }
                    }
                    // fields starts empty for tables other than Articles, Products and Col. The
                    // first template field then makes the list begin with a comma, such as
                    // ",Name,Value", which Trim(',') below removes. If the body has no field
                    // placeholders, the query selects *.
                    List<string> listdic = new List<string>();
                    string fields = "";
                    if (table == "Articles")
                    {
                        fields = fields + "Id,ColId,Url";
                    }
                    if (table == "Products")
                    {
                        fields = fields + "Id,ColId,LinkUrl as Url";
                    }
                    if (table == "Col")
                    {
                        fields = fields + "Id,ColId,Url,ColEnNav";
                    }
                    MatchCollection mcs1 = Regex.Matches(loop, @"{\$" + showname + @"\['.*?'\]}");
                    foreach (Match m1 in mcs1)
                    {
                        string fv = m1.Value.Replace("{$" + showname + "['", "");
                        fv = fv.Replace("']}", "");
                        string newfields = "," + fields + ",";
                        // Same field filter as in indexPage: Url, num, CName, ext.* and names
                        // already selected are skipped.
                        if (fv != "Url" && fv != "num" && fv != "CName" && !newfields.Contains("," + fv + ",") && !fv.ToLower().StartsWith("ext."))
                        {
                            listdic.Add(fv);
                            fields = fields + "," + fv;
                        }
                    }
                    if (!string.IsNullOrEmpty(limit))
                    {
                        if (limit.Contains(","))
                        {
                            string[] limitarr = limit.Split(',');
                            startlimit = limitarr[0];
                            endlimit = limitarr[1];
                        }
                        else
                        {
                            endlimit = limit;
                        }
                    }
                    // condition stays empty unless a condition attribute was given, in which case
                    // it becomes where 1=1 followed by that attribute's clauses.
                    if (!string.IsNullOrEmpty(condition))
                    {
                        condition = "where 1=1" + condition;
                    }
                    fields = fields.Trim(',');
                    if (string.IsNullOrEmpty(fields))
                    {
                        fields = "*";
                    }
                    // Same LIMIT arithmetic as in indexPage: start="2" with limit="5" gives limit
                    // 1,5.
                    string strsql = "select " + fields + " from " + table + " " + condition + " order by " + orderby + " limit " + endlimit;
                    if (int.Parse(startlimit) > 1)
                    {
                        int startcount = int.Parse(startlimit) - 1;
                        strsql = "select " + fields + " from " + table + " " + condition + " order by " + orderby + " limit " + startcount + "," + endlimit;
                    }
                    DataTable newdt = dbconn.dtable(strsql);
                    string strinnerhtml = "";
                    int newdtcount = 0;
                    // Rows render as in indexPage, except that picture pairs have no $index$,
                    // CreateDate is not reformatted and no ext values are looked up.
                    foreach (DataRow dr in newdt.Rows)
                    {
                        newdtcount++;
                        string innerhtml = loop;
                        // num is the one-based position of the row within this block's output.
                        innerhtml = innerhtml.Replace("{$" + showname + "['num']}", newdtcount.ToString());
                        if (table == "Articles" || table == "Products" || table == "Col")
                        {
                            string temstr = dr["Url"].ToString();
                            if (string.IsNullOrEmpty(temstr))
                            {
                                if (table == "Col")
                                {
                                    temstr = TagUrl + "/" + dr["ColEnNav"].ToString();
                                }
                                else
                                {
                                    DataTable ColEnNavdt = dbconn.dtable("select ColEnNav from Col where ColId='" + dr["ColId"].ToString() + "'");
                                    temstr = TagUrl + "/" + ColEnNavdt.Rows[0]["ColEnNav"].ToString() + "/" + dr["Id"].ToString();
                                }
                            }
                            innerhtml = innerhtml.Replace("{$" + showname + "['Url']}", temstr);
                        }
                        else
                        {
                            innerhtml = innerhtml.Replace("{$" + showname + "['Url']}", "");
                        }
                        foreach (string s in listdic)
                        {
                            string tempstr = dr[s].ToString();
                            MatchCollection mcs2 = Regex.Matches(innerhtml, @"{\$" + showname + "\\['" + s + @"'\]}[\s\S]*?{/\$" + showname + "\\['" + s + @"'\]}");
                            foreach (Match m2 in mcs2)
                            {
                                string temv = m2.Value;
                                string temvalue = temv.Replace("{$" + showname + "['" + s + "']}", "").Replace("{/$" + showname + "['" + s + "']}", "");
                                string addvalue = "";
                                if (!string.IsNullOrEmpty(tempstr))
                                {
                                    string[] pics = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[0].Split('|');
                                    string[] picTexts = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[1].Split('|');
                                    for (int i = 0; i < pics.Length; i++)
                                    {
                                        addvalue = addvalue + temvalue.Replace("$PicPath$", pics[i]).Replace("$PicText$", picTexts[i]);
                                    }
                                }
                                innerhtml = innerhtml.Replace(temv, addvalue);
                            }
                            innerhtml = innerhtml.Replace("{$" + showname + "['" + s + "']}", tempstr);
                        }
                        strinnerhtml = strinnerhtml + innerhtml;
                    }
                    // Replaces every identical copy of the whole dicloop block with the rows
                    // rendered for it.
                    Content = Content.Replace(m.Value, strinnerhtml);
                }
            }
            // A second pass for dicloopsub, the same as for loopsub in indexPage: by now the inner
            // blocks have been copied once per outer row.
            if (Regex.Match(Content, @"{dicloopsub.*?}[\s\S]*?{/dicloopsub}").Success)
            {
                Content = Content.Replace("{dicloopsub", "{dicloop");
                Content = Content.Replace("{/dicloopsub", "{/dicloop");
                Content = dicLoop(Content);
            }
            return Content;
        }

        /// <summary>
        /// 列表php标签
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string listPage(string Content, string Id, string table, string EnName, string pageNum = "1", string Model = "", string TagUrl = "")
        {
            // Includes and custom tags are resolved before the column placeholders, so tags inside
            // included files get filled too.
            Content = includeReplace(Content, Model);
            Content = CustomTag(Content);
            // Default page size is 20 rows; the column's ListPageCount overrides it when it is not
            // 0. colId and enNav stay empty when the column is not found.
            string pagesize = "20";
            string colId = "";
            string enNav = "";
            // Id is reduced to its numeric form, and anything that does not parse becomes 0: "12"
            // stays 12, while "12a" gives 0.
            Id = long.TryParse(Id, out long numericId) ? numericId.ToString() : "0";
            //当前栏目
            DataTable currentdt = dbconn.dtable("select * from Col where Id='" + Id + "'");
            // The {$type[...]} placeholders are filled only when the column exists; otherwise they
            // remain, and indexPage later blanks only {$type['ColId']}.
            if (currentdt.Rows.Count > 0)
            {
                colId = currentdt.Rows[0]["ColId"].ToString();
                enNav = currentdt.Rows[0]["ColEnNav"].ToString();
                if (currentdt.Rows[0]["ListPageCount"].ToString() != "0")
                {
                    pagesize = currentdt.Rows[0]["ListPageCount"].ToString();
                }
                Content = Content.Replace("{$type['Id']}", currentdt.Rows[0]["Id"].ToString());
                Content = Content.Replace("{$type['ColId']}", currentdt.Rows[0]["ColId"].ToString());
                // The parent is the column whose ColId is this one minus its last three
                // characters: 001002003 has parent 001002. PId and ParentColName are blanked for
                // ColIds of three characters or fewer, and when no parent row is found.
                if (currentdt.Rows[0]["ColId"].ToString().Length > 3)
                {
                    DataTable pardt = dbconn.dtable("select Id,ColName from Col where ColId='" + currentdt.Rows[0]["ColId"].ToString().Substring(0, currentdt.Rows[0]["ColId"].ToString().Length - 3) + "'");
                    if (pardt.Rows.Count > 0)
                    {
                        Content = Content.Replace("{$type['PId']}", pardt.Rows[0]["Id"].ToString());
                        Content = Content.Replace("{$type['ParentColName']}", pardt.Rows[0]["ColName"].ToString());
                    }
                    else
                    {
                        Content = Content.Replace("{$type['PId']}", "");
                        Content = Content.Replace("{$type['ParentColName']}", "");
                    }
                }
                else
                {
                    Content = Content.Replace("{$type['PId']}", "");
                    Content = Content.Replace("{$type['ParentColName']}", "");
                }
                Content = Content.Replace("{$type['ColDetail']}", currentdt.Rows[0]["ColDetail"].ToString());
                Content = Content.Replace("{$type['Contents']}", currentdt.Rows[0]["Contents"].ToString());
                Content = Content.Replace("{$type['ColName']}", currentdt.Rows[0]["ColName"].ToString());
                Content = Content.Replace("{$type['ColEnName']}", currentdt.Rows[0]["ColEnName"].ToString());
                Content = Content.Replace("{$type['ColPicPath']}", currentdt.Rows[0]["ColPicPath"].ToString());
                //栏目SEO标题，关键词，描述替换
                string seoTitle = currentdt.Rows[0]["SeoTitle"].ToString();
                // The SEO title falls back to the column name. Keyword and description fall back
                // to the site settings, and stay empty if those are empty too or SystemSet has no
                // row.
                if (string.IsNullOrEmpty(seoTitle))
                {
                    seoTitle = currentdt.Rows[0]["ColName"].ToString();
                }
                string seoKeyword = currentdt.Rows[0]["SeoKeyword"].ToString();
                string seoDescription = currentdt.Rows[0]["SeoDescription"].ToString();
                DataTable systemdt = getSystemSet();
                if (systemdt.Rows.Count > 0)
                {
                    if (string.IsNullOrEmpty(seoKeyword))
                    {
                        seoKeyword = systemdt.Rows[0]["SeoKeyword"].ToString();
                    }
                    if (string.IsNullOrEmpty(seoDescription))
                    {
                        seoDescription = systemdt.Rows[0]["SeoDescription"].ToString();
                    }
                }
                Content = Content.Replace("{$type['SeoTitle']}", seoTitle);
                Content = Content.Replace("{$type['SeoKeyword']}", seoKeyword);
                Content = Content.Replace("{$type['SeoDescription']}", seoDescription);
                //当前位置标签
                Match posTag = Regex.Match(Content, @"{positions}[\s\S]*?{/positions}");
                // The breadcrumb repeats the text between {positions} and {/positions} once per
                // ancestor level. It starts at the first six characters of ColId and adds three
                // each step: ColId 001002003 gives columns 001002 and 001002003. Only the first
                // positions block is handled.
                if (posTag.Success)
                {
                    string tagvalue = posTag.Value;
                    string tagstr = tagvalue.Replace("{positions}", "").Replace("{/positions}", "");
                    string posstr = "";
                    string curcolname = "";
                    for (int i = 6; i <= colId.Length; i = i + 3)
                    {
                        string curcolid = colId.Substring(0, i);
                        DataTable curColIddt = dbconn.dtable("select Url,ColEnName,ColName from Col where ColId='" + curcolid + "'");
                        if (curColIddt.Rows.Count > 0)
                        {
                            // An ancestor with no Url links to the path of ColEnName values
                            // gathered so far, such as /about/team at the second level. Levels
                            // with no matching row are skipped and add nothing to that path.
                            string url = curColIddt.Rows[0]["Url"].ToString();
                            curcolname = curcolname + "/" + curColIddt.Rows[0]["ColEnName"].ToString();
                            if (string.IsNullOrEmpty(url))
                            {
                                url = curcolname;
                            }
                            posstr = posstr + tagstr.Replace("{$v['Url']}", url).Replace("{$v['ColName']}", curColIddt.Rows[0]["ColName"].ToString());
                        }
                    }
                    Content = Content.Replace(tagvalue, posstr);
                }
            }
            // Each {foreach ...} block lists published records of table that belong to the current
            // column or any of its descendants, one page at a time according to pageNum.
            MatchCollection mcs = Regex.Matches(Content, @"{foreach.*?}[\s\S]*?{/foreach}");
            foreach (Match m in mcs)
            {
                string foreachstr = m.Value;
                string innerHtml = foreachstr;
                innerHtml = Regex.Replace(innerHtml, "{foreach.*?}", "");
                innerHtml = innerHtml.Replace("{/foreach}", "");
                string asname = "v";
                Match asex = Regex.Match(foreachstr, "as=\".*?\"");
                if (asex.Success)
                {
                    asname = asex.Value.Replace("as=\"", "");
                    asname = asname.Replace("\"", "");
                }
                // Default order is Sort, then Id, both descending. An orderby attribute replaces
                // it exactly as written, with no direction added.
                string orderby = "Sort desc,Id desc";
                Match orderbyex = Regex.Match(foreachstr, "orderby=\".*?\"");
                if (orderbyex.Success)
                {
                    string ov = orderbyex.Value;
                    ov = ov.Replace("orderby=\"", "");
                    ov = ov.Replace("\"", "");
                    if (!string.IsNullOrEmpty(ov))
                    {
                        orderby = ov;
                    }
                }
                // The prefix match includes records of descendant columns. When the column was not
                // found, colId is empty and ColId like '%' lets every published row through.
                string listwhere = " and Status=1 and ColId like '" + colId + "%'";
                Match condex = Regex.Match(foreachstr, "condition=\".*?\"");
                if (condex.Success)
                {
                    string cedvalue = condex.Value.Replace("condition=\"", "");
                    cedvalue = cedvalue.Replace("\"", "");
                    if (!string.IsNullOrEmpty(cedvalue))
                    {
                        cedvalue = cedvalue.Replace("&", " and ");
                        cedvalue = cedvalue.Replace("|", " or ");
                        listwhere = listwhere + " and " + cedvalue;
                    }
                }
                string thispagesize = pagesize;
                List<string> listdic = new List<string>();
                // Id and Url are always selected, because the row loop below reads both. Products
                // expose LinkUrl under the name Url.
                string fields = "Id,Url";
                if (table == "Products")
                {
                    fields = "Id,LinkUrl as Url";
                }
                // Template fields are appended to the select list, except num, CName, ext.* names
                // and names the list already contains.
                MatchCollection mcs1 = Regex.Matches(innerHtml, @"{\$" + asname + @"\['.*?'\]}");
                foreach (Match m1 in mcs1)
                {
                    string fv = m1.Value.Replace("{$" + asname + "['", "");
                    fv = fv.Replace("']}", "");
                    if (fv != "url" && fv != "num" && fv != "CName" && !fields.Contains(fv) && !fv.ToLower().StartsWith("ext."))
                    {
                        listdic.Add(fv);
                        fields = fields + "," + fv;
                    }
                }
                if (!string.IsNullOrEmpty(listwhere))
                {
                    listwhere = " where 1=1" + listwhere;
                }
                // The offset is (pageNum - 1) × pagesize: page 3 at 20 per page gives limit 40,20.
                // pageNum and the page size must parse as integers.
                string strsql = "select " + fields + " from " + QuoteName(table) + " " + listwhere + " order by " + orderby + " limit " + thispagesize;
                if (int.Parse(pageNum) > 1)
                {
                    int to = (int.Parse(pageNum) - 1) * int.Parse(thispagesize);
                    strsql = "select " + fields + " from " + QuoteName(table) + " " + listwhere + " order by " + orderby + " limit " + to + "," + thispagesize;
                }
                DataTable newdt = dbconn.dtable(strsql);
                string strinnerhtml = "";
                // A record with no URL gets TagUrl/enNav/Id, built from the current column's
                // ColEnNav rather than the record's own column.
                foreach (DataRow dr in newdt.Rows)
                {
                    string temphtml = innerHtml;
                    string temurl = dr["Url"].ToString();
                    temphtml = temphtml.Replace("{$" + asname + "['Id']}", dr["Id"].ToString());
                    if (string.IsNullOrEmpty(temurl))
                    {
                        temurl = TagUrl + "/" + enNav + "/" + dr["Id"].ToString();
                    }
                    temphtml = temphtml.Replace("{$" + asname + "['Url']}", temurl);
                    // Fields and picture pairs are filled as in indexPage: pairs first, then
                    // single tags, with CreateDate reformatted.
                    foreach (string s in listdic)
                    {
                        string tempstr = dr[s].ToString();
                        if (s == "CreateDate")
                        {
                            tempstr = DateTime.Parse(tempstr).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        MatchCollection mcs2 = Regex.Matches(temphtml, @"{\$" + asname + "\\['" + s + @"'\]}[\s\S]*?{/\$" + asname + "\\['" + s + @"'\]}");
                        foreach (Match m2 in mcs2)
                        {
                            string temv = m2.Value;
                            string temvalue = temv.Replace("{$" + asname + "['" + s + "']}", "").Replace("{/$" + asname + "['" + s + "']}", "");
                            string addvalue = "";
                            if (!string.IsNullOrEmpty(tempstr))
                            {
                                string[] pics = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[0].Split('|');
                                string[] picTexts = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[1].Split('|');
                                for (int i = 0; i < pics.Length; i++)
                                {
                                    int inx = i + 1;
                                    addvalue = addvalue + temvalue.Replace("$PicPath$", pics[i]).Replace("$PicText$", picTexts[i]).Replace("$index$", inx.ToString());
                                }
                            }
                            temphtml = temphtml.Replace(temv, addvalue);
                        }
                        temphtml = temphtml.Replace("{$" + asname + "['" + s + "']}", tempstr);
                    }
                    // Ext values use PlatId 1 for Articles and 0 for every other table. No order
                    // is given, so on duplicate field names the database's row order decides which
                    // value is used.
                    string datatype = "0";
                    if (table == "Articles")
                    {
                        datatype = "1";
                    }
                    DataTable extdt = dbconn.dtable(@"select QueryCount,IntValue,NumberValue,TextAreaValue,TextValue,SeoTitle from ColFieldsForValue where PlatId=" + datatype + " and DataId=" + dr["Id"] + "");
                    foreach (DataRow tempdr in extdt.Rows)
                    {
                        string qc = tempdr["QueryCount"].ToString();
                        string temvalue = "";
                        if (qc == "1")
                        {
                            temvalue = tempdr["IntValue"].ToString();
                        }
                        else if (qc == "2")
                        {
                            temvalue = tempdr["NumberValue"].ToString();
                        }
                        else if (qc == "3")
                        {
                            temvalue = tempdr["TextAreaValue"].ToString();
                        }
                        else if (qc == "4")
                        {
                            temvalue = tempdr["TextValue"].ToString();
                        }
                        temphtml = temphtml.Replace("{$" + asname + "['ext." + tempdr["SeoTitle"] + "']}", temvalue);
                    }
                    // Any ext placeholder with no stored value is removed.
                    temphtml = Regex.Replace(temphtml, "{\\$" + asname + @"\['ext\..*?'\]}", "");
                    strinnerhtml = strinnerhtml + temphtml;
                }
                Content = Content.Replace(foreachstr, strinnerhtml);
                // Pagination tags are filled only if the text contains {$pre_page_url}. The count
                // query reuses the same where clause, so the total matches the listed rows. With
                // several foreach blocks, the first one processed sets the navigation, and later
                // blocks find the tags gone. Links are built on enNav, for example /news_2.
                if (Content.Contains("{$pre_page_url}"))
                {
                    string pagecount = "0";
                    strsql = "select count(Id) from " + QuoteName(table) + " " + listwhere;
                    DataTable pagedt = dbconn.dtable(strsql);
                    if (pagedt.Rows.Count > 0)
                    {
                        pagecount = pagedt.Rows[0][0].ToString();
                    }
                    Content = getPageNav(Content, int.Parse(pagecount), int.Parse(thispagesize), int.Parse(pageNum), enNav);
                }
            }
            // indexPage then handles includes again, site settings, custom tags, loops and
            // functions. The page's own tags were filled first, so loop attributes can use them,
            // for example tid="{$type['Id']}".
            Content = indexPage(Content, Model, true, TagUrl);
            return Content;
        }

        /// <summary>
        /// 列表php标签2，以主表作为查询数据源调用数据
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="table"></param>
        /// <param name="pageNum"></param>
        /// <param name="pageSize"></param>
        /// <param name="Model"></param>
        /// <returns></returns>
        public string listPage2(string Content, string table, int pageNum=1, int pageSize=20, string Model = "", string TagUrl = "")
        {
            // Lists records of table without a current column: rows are restricted only by
            // Status=1 and any condition attribute, and paging comes from the integer arguments.
            Content = includeReplace(Content, Model);
            Content = CustomTag(Content);
            MatchCollection mcs = Regex.Matches(Content, @"{foreach.*?}[\s\S]*?{/foreach}");
            foreach (Match m in mcs)
            {
                string foreachstr = m.Value;
                string innerHtml = foreachstr;
                innerHtml = Regex.Replace(innerHtml, "{foreach.*?}", "");
                innerHtml = innerHtml.Replace("{/foreach}", "");
                string asname = "v";
                Match asex = Regex.Match(foreachstr, "as=\".*?\"");
                if (asex.Success)
                {
                    asname = asex.Value.Replace("as=\"", "");
                    asname = asname.Replace("\"", "");
                }
                // Default order is Sort, then Id, both descending; a non-empty orderby attribute
                // replaces it as written.
                string orderby = "Sort desc,Id desc";
                Match orderbyex = Regex.Match(foreachstr, "orderby=\".*?\"");
                if (orderbyex.Success)
                {
                    string ov = orderbyex.Value;
                    ov = ov.Replace("orderby=\"", "");
                    ov = ov.Replace("\"", "");
                    if (!string.IsNullOrEmpty(ov))
                    {
                        orderby = ov;
                    }
                }
                string listwhere = " and Status=1";
                Match condex = Regex.Match(foreachstr, "condition=\".*?\"");
                if (condex.Success)
                {
                    string cedvalue = condex.Value.Replace("condition=\"", "");
                    cedvalue = cedvalue.Replace("\"", "");
                    if (!string.IsNullOrEmpty(cedvalue))
                    {
                        cedvalue = cedvalue.Replace("&", " and ");
                        cedvalue = cedvalue.Replace("|", " or ");
                        listwhere = listwhere + " and " + cedvalue;
                    }
                }

                List<string> listdic = new List<string>();
                // For tables other than Products the select list starts empty. The first template
                // field adds a leading comma, which is trimmed below; with no fields at all the
                // query selects *.
                string fields = "";
                if (table == "Products")
                {
                    fields = fields + "Id,ColId,LinkUrl as Url";
                }
                MatchCollection mcs1 = Regex.Matches(innerHtml, @"{\$" + asname + @"\['.*?'\]}");
                foreach (Match m1 in mcs1)
                {
                    string fv = m1.Value.Replace("{$" + asname + "['", "");
                    fv = fv.Replace("']}", "");
                    if (fv != "Url" && fv != "num" && fv != "CName" && !fields.Contains(fv) && !fv.ToLower().StartsWith("ext."))
                    {
                        listdic.Add(fv);
                        fields = fields + "," + fv;
                    }
                }
                if (string.IsNullOrEmpty(fields))
                {
                    fields = "*";
                }
                else
                {
                    fields = fields.TrimStart(',');
                }
                if (!string.IsNullOrEmpty(listwhere))
                {
                    listwhere = " where 1=1" + listwhere;
                }
                // Offset arithmetic as in listPage: pageNum 2 with pageSize 20 gives limit 20,20.
                string strsql = "select " + fields + " from " + QuoteName(table) + " " + listwhere + " order by " + orderby + " limit " + pageSize;
                if (pageNum > 1)
                {
                    int to = (pageNum - 1) * pageSize;
                    strsql = "select " + fields + " from " + QuoteName(table) + " " + listwhere + " order by " + orderby + " limit " + to + "," + pageSize;
                }
                DataTable newdt = dbconn.dtable(strsql);
                string strinnerhtml = "";
                foreach (DataRow dr in newdt.Rows)
                {
                    string temphtml = innerHtml;
                    string temurl = "";
                    // Only Products rows get a URL: LinkUrl, or else TagUrl/ColEnNav/Id built from
                    // the record's own column, with an empty ColEnNav segment if that column is
                    // missing. Other tables render Url as empty.
                    if (table == "Products")
                    {
                        temurl = dr["Url"].ToString();
                        if (string.IsNullOrEmpty(temurl))
                        {
                            string den = "";
                            DataTable denDt = dbconn.dtable("select ColEnNav from Col where ColId='" + dr["ColId"].ToString() + "'");
                            if (denDt.Rows.Count > 0)
                            {
                                den = denDt.Rows[0]["ColEnNav"].ToString();
                            }
                            temurl = TagUrl + "/" + den + "/" + dr["Id"].ToString();
                        }
                    }
                    temphtml = temphtml.Replace("{$" + asname + "['Url']}", temurl);
                    foreach (string s in listdic)
                    {
                        string tempstr = dr[s].ToString();
                        // Any DateTime column is reformatted to yyyy-MM-dd HH:mm:ss; empty values
                        // are left as they are.
                        if (newdt.Columns[s].DataType == typeof(DateTime) && !string.IsNullOrEmpty(tempstr))
                        {
                            tempstr = DateTime.Parse(tempstr).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        // Same picture-pair expansion as in indexPage, and pairs are filled before
                        // the single tags for the same reason.
                        MatchCollection mcs2 = Regex.Matches(temphtml, @"{\$" + asname + "\\['" + s + @"'\]}[\s\S]*?{/\$" + asname + "\\['" + s + @"'\]}");
                        foreach (Match m2 in mcs2)
                        {
                            string temv = m2.Value;
                            string temvalue = temv.Replace("{$" + asname + "['" + s + "']}", "").Replace("{/$" + asname + "['" + s + "']}", "");
                            string addvalue = "";
                            if (!string.IsNullOrEmpty(tempstr))
                            {
                                string[] pics = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[0].Split('|');
                                string[] picTexts = tempstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[1].Split('|');
                                for (int i = 0; i < pics.Length; i++)
                                {
                                    int inx = i + 1;
                                    addvalue = addvalue + temvalue.Replace("$PicPath$", pics[i]).Replace("$PicText$", picTexts[i]).Replace("$index$", inx.ToString());
                                }
                            }
                            temphtml = temphtml.Replace(temv, addvalue);
                        }
                        temphtml = temphtml.Replace("{$" + asname + "['" + s + "']}", tempstr);
                    }
                    // No ext values are looked up here, so every ext placeholder in the row is
                    // removed.
                    temphtml = Regex.Replace(temphtml, "{\\$" + asname + @"\['ext\..*?'\]}", "");
                    strinnerhtml = strinnerhtml + temphtml;
                }
                Content = Content.Replace(foreachstr, strinnerhtml);
                if (Content.Contains("{$pre_page_url}"))
                {
                    string pagecount = "0";
                    strsql = "select count(Id) from " + QuoteName(table) + " " + listwhere;
                    DataTable pagedt = dbconn.dtable(strsql);
                    if (pagedt.Rows.Count > 0)
                    {
                        pagecount = pagedt.Rows[0][0].ToString();
                    }
                    // Page links get an empty prefix, so they come out as /_2 and so on, with /
                    // for the first page.
                    Content = getPageNav(Content, int.Parse(pagecount), pageSize, pageNum, "");
                }
            }
            Content = indexPage(Content, Model, true, TagUrl);
            return Content;
        }

        /// <summary>
        /// 分页设置
        /// </summary>
        /// <param name="recordcount"></param>
        /// <param name="pagesize"></param>
        /// <param name="pagenum"></param>
        public string getPageNav(string content, int recordcount, int pagesize, int pagenum, string para)
        {
            //根据记录数、每页显示记录数和当前页页号生成分页导航
            int pagecount = 0;
            // Page count is recordcount divided by pagesize, rounded up. 45 records at 20 per page
            // leave remainder 5, (45 - 5) / 20 = 2, plus one gives 3. 40 records give exactly 2,
            // and 0 records give 0. pagesize must not be zero.
            int temp = recordcount % pagesize;
            pagecount = (recordcount - temp) / pagesize;
            if (temp > 0)
            {
                pagecount++;
            }

            // Page 1 has no suffix: the first-page link is /para, and so is the previous link on
            // page 2, while later pages use /para_N. On page 1 both links become ###.
            if (pagenum > 1)
            {
                int pre = pagenum - 1;
                content = content.Replace("{$first_page_url}", "/" + para);
                if (pre > 1)
                {
                    content = content.Replace("{$pre_page_url}", "/" + para + "_" + pre);
                }
                else
                {
                    content = content.Replace("{$pre_page_url}", "/" + para);
                }
            }
            else
            {
                content = content.Replace("{$first_page_url}", "###");
                content = content.Replace("{$pre_page_url}", "###");
            }
            // The numbered links cover up to three pages on either side of the current page,
            // clipped to 1..pagecount. Page 2 of 3 gives links 1 to 3 with 2 marked cur; page 10
            // of 20 gives 7 to 13. Links to pages other than the current one use the _N form, page
            // 1 included.
            int start = pagenum - 3;
            int end = pagenum + 3;
            if (start < 1)
            {
                start = 1;
            }
            if (end > pagecount)
            {
                end = pagecount;
            }

            string pagenav = "";
            for (int i = start; i <= end; i++)
            {
                if (i == pagenum)
                {
                    pagenav = pagenav + "<a class=\"cur\">" + i + "</a>";
                }
                else
                {
                    pagenav = pagenav + "<a href=\"/" + para + "_" + i + "\">" + i + "</a>";
                }
            }
            content = content.Replace("{$page_num_url}", pagenav);

            // On the last page, or when pagenum is past pagecount, next and last become ###. With
            // zero records pagecount is 0, so page 1 also gets ###.
            if (pagenum < pagecount)
            {
                int next = pagenum + 1;
                content = content.Replace("{$next_page_url}", "/" + para + "_" + next);
                content = content.Replace("{$last_page_url}", "/" + para + "_" + pagecount);
            }
            else
            {
                content = content.Replace("{$next_page_url}", "###");
                content = content.Replace("{$last_page_url}", "###");
            }

            // The counters are plain numbers: 45 records at 20 per page, shown on page 2, fill 45,
            // 20, 2 and 3.
            content = content.Replace("{$total_count}", recordcount.ToString());
            content = content.Replace("{$page_size}", pagesize.ToString());
            content = content.Replace("{$page_num}", pagenum.ToString());
            content = content.Replace("{$page_count}", pagecount.ToString());
            // The jump box uses jQuery's $(this).prev().val() to read the typed number and goes to
            // /para_N.
            content = content.Replace("{$goto_page}", "<span>跳转至<input type=\"text\" value=\"1\" style=\"width:30px;\"><a href=\"javascript:void(0);\" onclick=\"window.location.href='/" + para + "_'+$(this).prev().val();\">GO</a></span>");
            return content;
        }

        /// <summary>
        /// 详细页php标签
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="Id"></param>
        /// <param name="table"></param>
        /// <param name="EnName"></param>
        /// <returns></returns>
        public string detailPage(string Content, string Id, string table, string EnName, string Model = "", string TagUrl = "")
        {
            Content = includeReplace(Content, Model);
            Content = CustomTag(Content);
            // Non-numeric Ids become 0, as in listPage.
            Id = long.TryParse(Id, out long numericId) ? numericId.ToString() : "0";
            // Increments the record's QueryCount and selects the record in one command, so every
            // render of the page raises the counter. The table name is wrapped by QuoteName.
            DataTable dt = dbconn.dtable("update " + QuoteName(table) + " set QueryCount=QueryCount+1 where Id=" + Id + ";select * from " + QuoteName(table) + " where Id=" + Id);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                //当前栏目
                DataTable currentdt = dbconn.dtable("select * from Col where ColId='" + dr["ColId"].ToString() + "'");
                if (currentdt.Rows.Count > 0)
                {
                    Content = Content.Replace("{$type['Id']}", currentdt.Rows[0]["Id"].ToString());
                    Content = Content.Replace("{$type['ColId']}", currentdt.Rows[0]["ColId"].ToString());
                    if (currentdt.Rows[0]["ColId"].ToString().Length > 3)
                    {
                        DataTable pardt = dbconn.dtable("select Id,ColName from Col where ColId='" + currentdt.Rows[0]["ColId"].ToString().Substring(0, currentdt.Rows[0]["ColId"].ToString().Length - 3) + "'");
                        if (pardt.Rows.Count > 0)
                        {
                            Content = Content.Replace("{$type['PId']}", pardt.Rows[0]["Id"].ToString());
                            Content = Content.Replace("{$type['ParentColName']}", pardt.Rows[0]["ColName"].ToString());
                        }
                        else
                        {
                            Content = Content.Replace("{$type['PId']}", "");
                            Content = Content.Replace("{$type['ParentColName']}", "");
                        }
                    }
                    else
                    {
                        Content = Content.Replace("{$type['PId']}", "");
                        Content = Content.Replace("{$type['ParentColName']}", "");
                    }
                    Content = Content.Replace("{$type['ColDetail']}", currentdt.Rows[0]["ColDetail"].ToString());
                    Content = Content.Replace("{$type['Contents']}", currentdt.Rows[0]["Contents"].ToString());
                    Content = Content.Replace("{$type['ColName']}", currentdt.Rows[0]["ColName"].ToString());
                    Content = Content.Replace("{$type['ColPicPath']}", currentdt.Rows[0]["ColPicPath"].ToString());
                }

                // {$Table} gives the table name. Record fields use the table name as prefix, so
                // with table Articles the field X fills {$Articles['X']}.
                Content = Content.Replace("{$Table}", table);
                string seoTitle = dr["SeoTitle"].ToString();
                string seoKeyword = dr["SeoKeyword"].ToString();
                string seoDescription = dr["SeoDescription"].ToString();
                string createDate = dr["CreateDate"].ToString();
                Content = Content.Replace("{$" + table + "['SeoTitle']}", seoTitle);
                Content = Content.Replace("{$" + table + "['SeoKeyword']}", seoKeyword);
                Content = Content.Replace("{$" + table + "['SeoDescription']}", seoDescription);
                // The table must have SeoTitle, SeoKeyword, SeoDescription and CreateDate columns,
                // and CreateDate must parse as a date, or these lines throw.
                Content = Content.Replace("{$" + table + "['CreateDate']}", DateTime.Parse(createDate).ToString("yyyy-MM-dd HH:mm:ss"));
                // Every column of the record is available as a tag, with the same paired picture
                // tags as loop bodies. Pairs are replaced before the single tag so that a pair's
                // opening tag is still intact.
                foreach (DataColumn dc in dt.Columns)
                {
                    string temstr = dr[dc.ColumnName].ToString();
                    if (dc.ColumnName == "CreateDate")
                    {
                        DateTime dtime = DateTime.Parse(temstr);
                        temstr = dtime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    MatchCollection mcs = Regex.Matches(Content, @"{\$" + table + "\\['" + dc.ColumnName + @"'\]}[\s\S]*?{/\$" + table + "\\['" + dc.ColumnName + @"'\]}");
                    foreach (Match m in mcs)
                    {
                        string temv = m.Value;
                        string temvalue = temv.Replace("{$" + table + "['" + dc.ColumnName + "']}", "").Replace("{/$" + table + "['" + dc.ColumnName + "']}", "");
                        string addvalue = "";
                        if (!string.IsNullOrEmpty(temstr))
                        {
                            string[] pics = temstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[0].Split('|');
                            string[] picTexts = temstr.Split(new string[] { "#cut#" }, StringSplitOptions.None)[1].Split('|');
                            for (int i = 0; i < pics.Length; i++)
                            {
                                int inx = i + 1;
                                addvalue = addvalue + temvalue.Replace("$PicPath$", pics[i]).Replace("$PicText$", picTexts[i]).Replace("$index$", inx.ToString());
                            }
                        }
                        Content = Content.Replace(temv, addvalue);
                    }
                    Content = Content.Replace("{$" + table + "['" + dc.ColumnName + "']}", temstr);
                }
                // indexPage runs after the record tags, so loop attributes can use record values,
                // for example condition="Id<>{$Articles['Id']}".
                Content = indexPage(Content, Model, true, TagUrl);
                //自定义字段调用
                string datatype = "0";
                if (table == "Articles")
                {
                    datatype = "1";
                }
                // Ext values are filled after indexPage, so ext tags used inside loop attributes
                // are still unfilled when the loops run. PlatId is 1 for Articles and 0 for every
                // other table.
                DataTable extdt = dbconn.dtable(@"select QueryCount,IntValue,NumberValue,TextAreaValue,TextValue,SeoTitle from ColFieldsForValue where PlatId=" + datatype + " and DataId=" + Id + "");
                foreach (DataRow tempdr in extdt.Rows)
                {
                    string qc = tempdr["QueryCount"].ToString();
                    string temvalue = "";
                    if (qc == "1")
                    {
                        temvalue = tempdr["IntValue"].ToString();
                    }
                    else if (qc == "2")
                    {
                        temvalue = tempdr["NumberValue"].ToString();
                    }
                    else if (qc == "3")
                    {
                        temvalue = tempdr["TextAreaValue"].ToString();
                    }
                    else if (qc == "4")
                    {
                        temvalue = tempdr["TextValue"].ToString();
                    }
                    Content = Content.Replace("{$" + table + "['ext." + tempdr["SeoTitle"] + "']}", temvalue);
                }
                Content = Regex.Replace(Content, "{\\$" + table + @"\['ext\..*?'\]}", "");
                // Runs again because indexPage called funcReplace before the ext values were in
                // place.
                Content = funcReplace(Content);

                //当前位置标签
                Match posTag = Regex.Match(Content, @"{positions}[\s\S]*?{/positions}");
                // Same breadcrumb as in listPage, built from the record's column. currentdt must
                // have a row here, since its ColId is read without a count check.
                if (posTag.Success)
                {
                    string tagvalue = posTag.Value;
                    string tagstr = tagvalue.Replace("{positions}", "").Replace("{/positions}", "");
                    string posstr = "";
                    string curcolname = "";
                    string colId = currentdt.Rows[0]["ColId"].ToString();
                    for (int i = 6; i <= colId.Length; i = i + 3)
                    {
                        string curcolid = colId.Substring(0, i);
                        DataTable curColIddt = dbconn.dtable("select Url,ColEnName,ColName from Col where ColId='" + curcolid + "'");
                        if (curColIddt.Rows.Count > 0)
                        {
                            string url = curColIddt.Rows[0]["Url"].ToString();
                            curcolname = curcolname + "/" + curColIddt.Rows[0]["ColEnName"].ToString();
                            if (string.IsNullOrEmpty(url))
                            {
                                url = curcolname;
                            }
                            posstr = posstr + tagstr.Replace("{$v['Url']}", url).Replace("{$v['ColName']}", curColIddt.Rows[0]["ColName"].ToString());
                        }
                    }
                    Content = Content.Replace(tagvalue, posstr);
                }
            }
            else
            {
                // With no such record the page still gets includes, settings and loops, but with
                // an empty model folder in the include path and no URL prefix.
                Content = indexPage(Content, "", true, "");
            }
            return Content;
        }

        /// <summary>
        /// 函数替换
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string funcReplace(string Content)
        {
            // newstr(text,...,n): every argument before the last is rejoined with commas to form
            // the text, so commas in it survive, and the last argument must be an integer. {fun
            // newstr(a,b,30)} passes "a,b" and 30 to function.get_substr. The pattern stops at the
            // first closing brace, so the text cannot contain one.
            MatchCollection mcs = Regex.Matches(Content, @"{fun newstr(.*?)}");
            foreach (Match m in mcs)
            {
                string funstr = m.Value;
                string[] vs = funstr.Replace("{fun newstr(", "").Replace(")}", "").Split(',');
                string rep = "";
                for (int i = 0; i < vs.Length - 1; i++)
                {
                    rep = rep + vs[i] + ",";
                }
                rep = rep.TrimEnd(',');
                int num = int.Parse(vs[vs.Length - 1]);
                rep = function.get_substr(rep, num);
                Content = Content.Replace(funstr, rep);
            }

            //date函数替换
            mcs = Regex.Matches(Content, @"{fun date(.*?)}");
            // date(value,'format'): the value must parse with DateTime.Parse, and the quoted
            // second argument is a .NET format string such as 'yyyy-MM-dd'. Arguments are split on
            // commas, so neither may contain one.
            foreach (Match m in mcs)
            {
                string temv = m.Value;
                string[] vs = temv.Replace("{fun date(", "").Replace(")}", "").Split(',');
                string timeStr = vs[0];
                string dateFormat = vs[1].Trim('\'');
                timeStr = DateTime.Parse(timeStr).ToString(dateFormat);
                Content = Content.Replace(temv, timeStr);
            }

            //noenter函数替换
            mcs = Regex.Matches(Content, @"{fun noenter([\s\S]*?)}");
            // noenter removes line feeds only; carriage returns stay. The [\s\S] pattern lets the
            // argument span several lines.
            foreach (Match m in mcs)
            {
                string temv = m.Value;
                string textvalue = temv.Replace("{fun noenter(", "").Replace(")}", "");
                textvalue = textvalue.Replace("\n", "");
                Content = Content.Replace(temv, textvalue);
            }

            //valbykey函数替换
            mcs = Regex.Matches(Content, @"{fun valbykey(.*?)}");
            // valbykey(value,'table','column'[,'key']) looks up column in table where key (Id by
            // default) equals value. The value is passed as a MySQL parameter and the names are
            // wrapped by QuoteName. {fun valbykey(5,'Col','ColName')} becomes the ColName of Col
            // row 5. If no row matches, the value itself is output, quotes included.
            foreach (Match m in mcs)
            {
                string temv = m.Value;
                string[] vs = temv.Replace("{fun valbykey(", "").Replace(")}", "").Split(',');
                string thisv = vs[0];
                string tablename = vs[1].Trim('\'');
                string tablecolumn = vs[2].Trim('\'');
                string tablekey = "Id";
                if (vs.Length > 3)
                {
                    tablekey = vs[3].Trim('\'');
                }
                DataTable getkeydt = dbconn.dtable("select " + QuoteName(tablecolumn) + " from " + QuoteName(tablename) + " where " + QuoteName(tablekey) + "=?v", new MySql.Data.MySqlClient.MySqlParameter[] { new MySql.Data.MySqlClient.MySqlParameter("?v", thisv.Trim('\'')) });
                if (getkeydt.Rows.Count > 0)
                {
                    thisv = getkeydt.Rows[0][0].ToString();
                }
                Content = Content.Replace(temv, thisv);
            }

            //if判断函数替换
            mcs = Regex.Matches(Content, @"{if.*?}[\s\S]*?{/if}");
            // {if(test(a,b))}yes{else}no{/if} keeps yes when the test holds and no otherwise;
            // without {else} the false branch is empty. Each {if is paired with the nearest {/if},
            // so if blocks cannot nest.
            foreach (Match m in mcs)
            {
                string temv = m.Value;
                string thestr = "";
                string funstr = "";
                Match thistag = Regex.Match(temv, @"{if.*?}");
                if (thistag.Success)
                {
                    funstr = thistag.Value;
                    string[] strarr = temv.Replace(funstr, "").Replace("{/if}", "").Split(new string[] { "{else}" }, StringSplitOptions.None);
                    string str1 = strarr[0];
                    string str2 = strarr.Length > 1 ? strarr[1] : "";
                    // Stripping {if( and )} leaves, for example, equal(a,b). Each test then
                    // removes its own name, and TrimEnd(')') removes the closing parenthesis. An
                    // unknown test name outputs an empty string.
                    funstr = funstr.Replace("{if(", "");
                    funstr = funstr.Replace(")}", "");
                    //判断等于
                    if (funstr.StartsWith("equal"))
                    {
                        // Compares the two strings exactly, with no trimming, so equal(a, a) is
                        // false because of the space.
                        string[] cs = funstr.Replace("equal(", "").TrimEnd(')').Split(',');
                        if (cs[0] == cs[1])
                        {
                            thestr = str1;
                        }
                        else
                        {
                            thestr = str2;
                        }
                    }
                    //判断数字足前者是否大于后者
                    if (funstr.StartsWith("number_more_than"))
                    {
                        string[] cs = funstr.Replace("number_more_than(", "").TrimEnd(')').Split(',');
                        // decimal.Parse throws on an argument that is not a number, such as a
                        // placeholder that was never filled.
                        if (decimal.Parse(cs[0]) > decimal.Parse(cs[1]))
                        {
                            thestr = str1;
                        }
                        else
                        {
                            thestr = str2;
                        }
                    }
                    //判断数字足前者是否小于后者
                    if (funstr.StartsWith("number_less_than"))
                    {
                        string[] cs = funstr.Replace("number_less_than(", "").TrimEnd(')').Split(',');
                        if (decimal.Parse(cs[0]) < decimal.Parse(cs[1]))
                        {
                            thestr = str1;
                        }
                        else
                        {
                            thestr = str2;
                        }
                    }
                    //判断日期足前者是否大于后者
                    if (funstr.StartsWith("datetime_more_than"))
                    {
                        string[] cs = funstr.Replace("datetime_more_than(", "").TrimEnd(')').Split(',');
                        // Both arguments must parse with DateTime.Parse, and the split on commas
                        // means neither may contain one.
                        if (DateTime.Parse(cs[0]) > DateTime.Parse(cs[1]))
                        {
                            thestr = str1;
                        }
                        else
                        {
                            thestr = str2;
                        }
                    }
                    //判断日期足前者是否小于后者
                    if (funstr.StartsWith("datetime_less_than"))
                    {
                        string[] cs = funstr.Replace("datetime_less_than(", "").TrimEnd(')').Split(',');
                        if (DateTime.Parse(cs[0]) < DateTime.Parse(cs[1]))
                        {
                            thestr = str1;
                        }
                        else
                        {
                            thestr = str2;
                        }
                    }
                }
                //去掉if标签
                Content = Content.Replace(temv, thestr);
            }

            //获取数据条数函数替换
            mcs = Regex.Matches(Content, @"{fun recordcount(.*?)}");
            // recordcount('table'[,'column'[,'where']]) outputs a row count, with & and | in the
            // where part turned into and and or. {fun
            // recordcount('Articles','Id','Status=1&Hot=1')} runs select count(Id) from Articles
            // where 1=1 and Status=1 and Hot=1. Arguments are split on commas, so none may contain
            // one.
            foreach (Match m in mcs)
            {
                string temv = m.Value;
                string temstr = temv.Replace("{fun recordcount(", "").Replace(")}", "");
                string[] vs = temstr.Split(',');
                string tablename = vs[0].TrimStart('\'').TrimEnd('\'');
                string columnname = "Id";
                string recordcount = "0";
                if (vs.Length > 1)
                {
                    columnname = vs[1].TrimStart('\'').TrimEnd('\'');
                }
                string wherename = "";
                if (vs.Length > 2)
                {
                    string wherenames = vs[2].TrimStart('\'').TrimEnd('\'');
                    if (!string.IsNullOrEmpty(wherenames))
                    {
                        wherenames = wherenames.Replace("&", " and ");
                        wherenames = wherenames.Replace("|", " or ");
                        wherename = " and " + wherenames;
                    }
                }
                DataTable queryrecdt = dbconn.dtable("select count(" + columnname + ") from " + tablename + " where 1=1 " + wherename);
                if (queryrecdt.Rows.Count > 0)
                {
                    recordcount = queryrecdt.Rows[0][0].ToString();
                }
                Content = Content.Replace(temv, recordcount);
            }
            return Content;
        }
        public string includeReplace(string Content, string Model = "")
        {
            // Each {include="file"} is replaced with the file under template/Model/ below the root
            // path that function.ReadInstance returns for /WebRootPath.txt. Matches are taken
            // once, so include tags inside an included file remain for a later pass, such as the
            // includeReplace call at the start of indexPage.
            MatchCollection mcs = Regex.Matches(Content, @"{include="".*?""}");
            foreach (Match m in mcs)
            {
                string temv = m.Value;
                string thisv = temv.Replace("{include=\"", "").Replace("\"}", "");
                string temStr = function.ReadInstanceByFull(function.ReadInstance("/WebRootPath.txt") + "/template/" + Model + "/" + thisv);
                Content = Content.Replace(temv, temStr);
            }
            return Content;
        }

        /// <summary>
        /// 获取网站设置
        /// </summary>
        /// <returns></returns>
        DataTable getSystemSet()
        {
            // The settings table is cached under the key SystemSet for twenty minutes from when it
            // is loaded. A cached object whose ToString is empty counts as a miss. Otherwise the
            // object is cast with as, which gives null if something other than a DataTable is
            // stored under that key.
            object dtobj = dbconn.oGetCache("SystemSet");
            if (dtobj.ToString() == "")
            {
                // Only the first row is read, so every settings tag comes from that single row.
                DataTable dtsys = dbconn.dtable("select * from SystemSet limit 1");
                dbconn.InsertCache("SystemSet", dtsys, DateTime.Now.AddMinutes(20));
                return dtsys;
            }
            else
            {
                return dtobj as DataTable;
            }
        }

        /// <summary>
        /// 表名加反引号
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string QuoteName(string name)
        {
            // Doubles any back-quote inside the name and wraps the result in back-quotes, so the
            // whole string is read as one MySQL identifier; a dotted name is not split into its
            // parts.
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
