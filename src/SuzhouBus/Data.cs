/*
 * Holds the shared current bus line, which is set before the detail page opens and read by it.
 * Also defines a LINQ to SQL context over a local database file in isolated storage, with BusLine
 * and Station tables.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Windows;
using System.Windows.Controls;

namespace SuzhouBus
{
    public class Data
    {
        public static BusLine CurrentBusLine { get; set; }
    }

    #region 数据库表定义
    public class BusDataContext : DataContext
    {
        // 指定数据库连接字符串，实例化上下文。
        public static string DBConnectionString = "Data Source=isostore:/SuzhouBus.sdf";


        public BusDataContext()
            : base(DBConnectionString)
        { }

        public BusDataContext(string connectionString) : base(connectionString) { }


        // 表示表的上下文数据视图。
        public Table<BusLine> BusLine;
        public Table<Station> Station;
    }
    #endregion
}
