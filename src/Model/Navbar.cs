/*
 * A menu tree. Each Navbar entry lists SubNavbar children, and each SubNavbar can list further
 * SubNavbar entries in subcontents, so nesting has no fixed depth. Levels are strings, and unset
 * lists are null.
 */
using System.Collections.Generic;

namespace melsafen.Model
{
    public class Navbar
    {
        //表格ID
        public string nav_id { get; set; }
        //等級
        public string nav_lv { get; set; }
        //圖示
        public string nav_img { get; set; }
        //分頁名稱
        public string nav_name { get; set; }
        //網址
        public string nav_url { get; set; }
        //內容
        public List<SubNavbar> contents { get; set; }

    }
    public class SubNavbar
    {
        //等級
        public string nav_lv { get; set; }
        //圖示
        public string nav_img { get; set; }
        //分頁名稱
        public string nav_name { get; set; }
        //網址
        public string nav_url { get; set; }
        //內容詳情
        public List<SubNavbar> subcontents { get; set; }
    }
}
