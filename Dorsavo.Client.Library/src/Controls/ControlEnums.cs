using System;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 业务操作模式
    /// </summary>
    public enum BusiOperateMode
    {
        /// <summary>
        /// 业务新增
        /// </summary>
        [Description("新增业务")]
        NewAdd,

        /// <summary>
        /// 业务复制
        /// </summary>
        [Description("复制新增")]
        CopyAdd,

        /// <summary>
        /// 业务刷新
        /// </summary>
        [Description("显示业务")]
        Refresh,

        /// <summary>
        /// 业务删除
        /// </summary>
        [Description("删除业务")]
        Deleting,
    }

    /// <summary>
    /// 打印时列的定制模式
    /// </summary>
    public enum ColumnPrintType
    {
        /// <summary>
        /// 不做特殊处理
        /// </summary>
        None,

        /// <summary>
        /// 只打印特定列
        /// </summary>
        Include,

        /// <summary>
        /// 不打印特定列
        /// </summary>
        Exclude,
    }

    /// <summary>
    /// 数据操作类型
    /// </summary>
    public enum DataOperateMode
    {
        /// <summary>
        /// 数据保存
        /// </summary>
        [Description("保存数据")]
        DataSave,
        
        /// <summary>
        /// 数据取消并刷新
        /// </summary>
        [Description("放弃数据")]
        DataCancel,

        /// <summary>
        /// 数据打印
        /// </summary>
        [Description("打印数据")]
        DataPrint, 
    }

    /// <summary>
    /// 文本编辑器的编辑模式
    /// </summary>
    public enum EditStyle
    {
        /// <summary>
        /// Values carry no explicit numbers, so reordering changes what stored ordinals mean.
        /// </summary>
        String,
        Integer,
        Double,
        Date,
        Time,
        IP,
        IDCard,
    } 

    /// <summary>
    /// 图标类型
    /// </summary>
    public enum TelleraIconType
    { 
        /// <summary>
        /// 自定义
        /// </summary>
        [Description("自定义")]
        Custom,

        /// <summary>
        /// 增加
        /// </summary>
        [Description("增加")]
        Add,

        /// <summary>
        /// 增加项
        /// </summary>
        [Description("增加项")]
        Add_Item,

        /// <summary>
        /// 取消
        /// </summary>
        [Description("取消")]
        Cancel,

        /// <summary>
        /// 关闭
        /// </summary>
        [Description("关闭")]
        Close,

        /// <summary>
        /// 确定
        /// </summary>
        [Description("确定")]
        Confirm,

        /// <summary>
        /// 复制
        /// </summary>
        [Description("复制")]
        Copy,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        Delete,

        /// <summary>
        /// 删除项
        /// </summary>
        [Description("删除项")]
        Delete_Item,

        /// <summary>
        /// 删除表
        /// </summary>
        [Description("删除表")]
        Delete_Table,

        /// <summary>
        /// 向下
        /// </summary>
        [Description("向下")]
        Down,

        /// <summary>
        /// 编辑
        /// </summary>
        [Description("编辑")]
        Edit,

        /// <summary>
        /// 邮件
        /// </summary>
        [Description("邮件")]
        Email,

        /// <summary>
        /// 导出
        /// </summary>
        [Description("导出")]
        Export,

        /// <summary>
        /// 过滤
        /// </summary>
        [Description("过滤")]
        Filter,

        /// <summary>
        /// 查找
        /// </summary>
        [Description("查找")]
        Find,

        /// <summary>
        /// 首笔
        /// </summary>
        [Description("首笔")]
        First,

        /// <summary>
        /// 导入
        /// </summary>
        [Description("导入")]
        Import,

        /// <summary>
        /// 插入
        /// </summary>
        [Description("插入")]
        Insert,

        /// <summary>
        /// 末笔
        /// </summary>
        [Description("末笔")]
        Last,

        /// <summary>
        /// 左移
        /// </summary>
        [Description("左移")]
        Left,

        /// <summary>
        /// 右移
        /// </summary>
        [Description("右移")]
        Right,

        /// <summary>
        /// 下笔
        /// </summary>
        [Description("下笔")]
        Next,

        /// <summary>
        /// 选项
        /// </summary>
        [Description("选项")]
        Option,

        /// <summary>
        /// 粘贴
        /// </summary>
        [Description("粘贴")]
        Paste,

        /// <summary>
        /// 上笔
        /// </summary>
        [Description("上笔")]
        Prev,

        /// <summary>
        /// 预览
        /// </summary>
        [Description("预览")]
        Preview,

        /// <summary>
        /// 打印
        /// </summary>
        [Description("打印")]
        Print,

        /// <summary>
        /// 查询
        /// </summary>
        [Description("查询")]
        Query,

        /// <summary>
        /// 刷新
        /// </summary>
        [Description("刷新")]
        Refresh,

        /// <summary>
        /// 移除
        /// </summary>
        [Description("移除")]
        Remove,

        /// <summary>
        /// 移除项
        /// </summary>
        [Description("移除项")]
        Remove_Item,

        /// <summary>
        /// 返回
        /// </summary>
        [Description("返回")]
        Return,

        /// <summary>
        /// 保存
        /// </summary>
        [Description("保存")]
        Save,

        /// <summary>
        /// 保存并新增
        /// </summary>
        [Description("保存并新增")]
        SaveAndAdd,

        /// <summary>
        /// 保存并关闭
        /// </summary>
        [Description("保存并关闭")]
        SaveAndClose,

        /// <summary>
        /// 统计
        /// </summary>
        [Description("统计")]
        Statistics,

        /// <summary>
        /// 向上
        /// </summary>
        [Description("向上")]
        Up, 
        
        /// <summary>
        /// 清除图文
        /// </summary>
        [Description("清除")]
        Clear,

        /// <summary>
        /// 配置
        /// </summary>
        [Description("配置")]
        Config,

        /// <summary>
        /// 路由
        /// </summary>
        [Description("路由")]
        Route,

        /// <summary>
        /// 向前
        /// </summary>
        [Description("向前")]
        Forward,

        /// <summary>
        /// 向后
        /// </summary>
        [Description("向后")]
        Back,

        /// <summary>
        /// 菜单
        /// </summary>
        [Description("菜单")]
        Menu,

        /// <summary>
        /// 查看
        /// </summary>
        [Description("查看")]
        View,

        /// <summary>
        /// 回收
        /// </summary>
        [Description("回收")]
        Recycle,

        /// <summary>
        /// 剪切
        /// </summary>
        [Description("剪切")]
        Cut,

        /// <summary>
        /// 选择
        /// </summary>
        [Description("选择")]
        Select,

        /// <summary>
        /// 角色
        /// </summary>
        [Description("角色")]
        Role,

        /// <summary>
        /// 权限
        /// </summary>
        [Description("权限")]
        Auth,

        /// <summary>
        /// 绑定
        /// </summary>
        [Description("绑定")]
        Bind,

        /// <summary>
        /// 图表
        /// </summary>
        [Description("图表")]
        Chart,

        /// <summary>
        /// 明细
        /// </summary>
        [Description("明细")]
        Detail,

        /// <summary>
        /// 禁止
        /// </summary>
        [Description("禁止")]
        Forbid,

        /// <summary>
        /// 发布
        /// </summary>
        [Description("发布")]
        Publish,

        /// <summary>
        /// 重新发布
        /// </summary>
        [Description("重新发布")]
        Republish,

        /// <summary>
        /// 恢复
        /// </summary>
        [Description("恢复")]
        Restore,

        /// <summary>
        /// 撤销
        /// </summary>
        [Description("撤销")]
        Revoke,

        /// <summary>
        /// 目录选项
        /// </summary>
        [Description("目录选项")]
        FolderYellowOptions,

        /// <summary>
        /// 无图标
        /// </summary>
        [Description("")]
        None,
    }

    /// <summary>
    /// 流程节点类型
    /// </summary>
    [Flags]
    public enum FlowNodeType
    {
        /// <summary>
        /// 无(全部节点)
        /// </summary>
        [Description("无")]
        None = 0,

        /// <summary>
        /// Values are single bits, so a node can combine a position with IsMust, for example First
        /// | IsMust = 0x0009.
        /// </summary>
        [Description("首节点")]
        First = 0x0001,

        [Description("中间节点")]
        Middle = 0x0002,

        [Description("末节点")]
        Last = 0x0004,

        /// <summary>
        /// Marks a must-be-valid node on top of its position bits, not a position itself.
        /// </summary>
        [Description("必须有效")]
        IsMust = 0x0008,
    }

    /// <summary>
    /// 图片特殊按钮类型
    /// </summary>
    [Flags]
    public enum ImageButtons
    {
        /// <summary>
        /// Bit flags; several buttons can be shown together, for example Select | Camera = 0x0005.
        /// </summary>
        Select = 0x0001,

        Paste = 0x0002,

        Camera = 0x0004,

        Remove = 0x0008,

        /// <summary>
        /// 下载（保存图像）
        /// </summary>
        BtnDownload = 0x0010,
    }

    /// <summary>
    /// 标签位置
    /// </summary>
    public enum LabelPosition
    {
        Left,
        Top,
    }

    /// <summary>
    /// 链接标签下横线的显示策略
    /// </summary>
    public enum LinkLabelBehavior
    {
        // 系统默认
        SystemDefault,

        // 总是加下横线
        AlwaysUnderline,

        // 鼠标悬停加下横线
        HoverUnderline,

        // 总是不加下划线
        NeverUnderline,
    }

    /// <summary>
    /// 数据表特殊列类型
    /// </summary>
    public enum NumColumnType
    {
        /// <summary>
        /// Values carry no explicit numbers, so reordering changes what stored ordinals mean.
        /// </summary>
        None,

        RowNum,

        TotalNum,
    }

    /// <summary>
    /// 文本块类型
    /// </summary>
    public enum TextBlockType
    {
        /// <summary>
        /// Values carry no explicit numbers, so reordering changes what stored ordinals mean.
        /// </summary>
        PageTitle,

        PageHeaderLabel,

        PageFooterLabel,

        Writermark
    }

    /// <summary>
    /// 文件格式（取值按扩展名解析，数值存入FILETYPE字段，0为未定义）
    /// </summary>
    public enum TelleraFileFormat
    {
        Undefined = 0,
        Doc,
        Docx,
        Rtf,
        Ppt,
        Pptx,
        Xls,
        Xlsx,
        Xps,
        Pdf,
        Bmp,
        Png,
        Jpg,
        Jpeg,
    }

    /// <summary>
    /// 文件类别（可组合）
    /// </summary>
    [Flags]
    public enum TelleraFileType
    {
        UNKNOW = 0,
        DOC = 0x0001,
        PPT = 0x0002,
        XLS = 0x0004,
        XPS = 0x0008,
        PDF = 0x0010,
        IMAGE = 0x0020,
    }
}
