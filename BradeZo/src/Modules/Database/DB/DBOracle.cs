/*
 * Reports Oracle as its database type through a fixed property; Init always succeeds and Dispose
 * releases nothing.
 */
using System.Data.Common;

namespace BradeZo.Modules.Database.DB
{
    public class DBOracle
    {
        public DataBaseTypeEnum DBType
        { 
            get
            {
                return DataBaseTypeEnum.Oracle;
            }
        }

        public bool Init()
        { 
            return true; 
        }

        public void Dispose()
        {
        }
    }
}
