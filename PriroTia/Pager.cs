/*
 * Carries paging state as plain properties with no checks: a 1-based page index (default 1), rows
 * per page, sort direction (ascending by default) and a total row count, which the tests expect
 * the paging query to fill in.
 */
namespace PriroTia
{
    //分页信息
    public class Pager
    {
        int index = 1;
        //页码，从1开始
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        int size;
        //每页的行数
        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        bool orderType = true;
        //true 升序，false 降序
        public bool OrderType
        {
            get { return orderType; }
            set { orderType = value; }
        }

        int itemCount;
        //总记录数
        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; }
        }
    }
}
