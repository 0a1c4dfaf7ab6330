/*
 * Static pass-throughs from AdvSchedule records to AdvScheduleDal. Get passes an anonymous object
 * holding the id to GetWhere and returns the first match, or null when there is none.
 */
using System.Linq;
using QuameNex.Dal.Face;
using QuameNex.Model.Face;

namespace QuameNex.Bll
{
   public class AdvScheduleBll
   {
       public static AdvSchedule Get(int id)
       {
           var result = AdvScheduleDal.Instance.GetWhere(new { id }).FirstOrDefault();
           return result;
       }
       public static int Edit(AdvSchedule mod)
       {
           return AdvScheduleDal.Instance.Edit(mod);
       }
       /// <summary>
       /// The ids string goes to the DAL unchanged.
       /// </summary>
       public static int Delete(string ids)
       {
           return AdvScheduleDal.Instance.Delete(ids);
       }

       /// <summary>
       /// 添加计划
       /// </summary>
       /// <param name="mod">计划数据</param>
       public static int Add(AdvSchedule mod)
       {
           return AdvScheduleDal.Instance.Add(mod);
       }
   }
}
