using SQLite;

namespace BrireRel.Database.Abstract
{

    //形成支持该 adnroid ios winphone 三个平台的接口 从而建立相应的 sqlitetables数据库文件
    public interface IDatabase
    {
        /// <summary>
        /// Returns the SQLite-net connection that shared code uses for local tables.
        /// </summary>
        SQLiteConnection DBConnect();
    }

}
