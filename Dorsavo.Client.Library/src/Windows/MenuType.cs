namespace Dorsavo.Windows
{
    /// <summary>
    /// 菜单节点类型：GetMenuNodeType 返回目录或页面节点，MENU_TYPE 中的流程菜单
    /// </summary>
    public enum MenuType
    {
        /// <summary>目录节点</summary>
        DirectoryNode = 0,

        /// <summary>菜单页面节点</summary>
        MenuPage = 1,

        /// <summary>主流程菜单</summary>
        BillList = 2,

        /// <summary>流程节点菜单</summary>
        ListView = 3,
    }
}
