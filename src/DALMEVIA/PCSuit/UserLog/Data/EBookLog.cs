/*
 * Records e-book counts, a total plus one BookItem per file extension, under the class name
 * EBookLog, which matches LogConstant.Data.EBOOK.
 */
using System.Collections.Generic;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class EBookLog : UserLogBase
    {
        public int count; //总数
        public List<BookItem> table; //已租借图书 

        public override string GetClassName()
        {
            return "EBookLog";
        }

        public class BookItem
        {
            public string extension; //文件类型 .pdf .epub
            public int count; //租借数量
        }
    }
}
