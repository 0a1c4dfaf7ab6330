/*
 * Tree node whose lowercase property names match the easyui tree JSON format, nesting through
 * children.
 */
using System.Collections.Generic;

namespace QuameNex.Common
{
    /// <summary>
    /// 树节点（easyui tree 格式）
    /// </summary>
    public class TreeDTO
    {
        public string id { get; set; }
        public string text { get; set; }
        public string state { get; set; }
        public List<TreeDTO> children { get; set; }
    }
}
