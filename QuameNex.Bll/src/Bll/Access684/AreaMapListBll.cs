/*
 * Returns the area tree as a JSON string, through a shared singleton instance. Callers that are
 * not admins get only the children returned for their role id, while admins get every child of
 * root 0. The tree grid and the map view share this method, so the isadmin flag picks which of the
 * two data-access calls runs.
 */
using QuameNex.Model;
using QuameNex.Common;
using QuameNex.Dal.Access684;

namespace QuameNex.Bll.Access684
{
   public class AreaMapListBll
    {

       /// <summary>
        /// 实例化SingletonProvider<AreaMapListBll>
       /// </summary>
       public static AreaMapListBll Instance
        {
             get
             {
                return QuameNex.Common.Provider.SingletonProvider<AreaMapListBll>.Instance;
             }
        }

        /// <summary>
       /// 因 为 tree 表格与小人图查询公用，有些地方 treegrid 展示所有区域，小人图只展示有权限看的区域，所以要根据情况要得到数据
       /// </summary>
       public string GetMapTreegridData(int roleid, bool isadmin)
       {
           string  resultMessage = string.Empty;
           // Non-admins pass the role id with parent 0, so the tree is cut down to what that role
           // can see. An empty result serializes to "[]", which EmapTreeCaiBll checks for.
           if (!isadmin)
           {
               resultMessage = JSONhelper.ToJson(AreaMapListDal.Instance.GetChildren(roleid, 0));   
           }
           else
           {
               resultMessage = JSONhelper.ToJson(AreaMapListDal.Instance.GetChildren( 0)); 
           }
           return resultMessage; 
       }
      

     }
}
