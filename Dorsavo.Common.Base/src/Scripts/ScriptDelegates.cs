namespace Dorsavo.Scripts
{
    /// <summary>
    /// 表示调用脚本的方法
    /// </summary>
    public delegate void CallScriptDelegate();

    /// <summary>
    /// 表示从活动对象获取值的方法
    /// </summary>
    /// <param name="ActiveObject">活动对象</param>
    /// <returns>获取的值</returns>
    public delegate object GetValueDelegate(object ActiveObject);

    /// <summary>
    /// 表示向活动对象设置值的方法
    /// </summary>
    /// <param name="ActiveObject">活动对象</param>
    /// <param name="value">要设置的值</param>
    public delegate void SetValueDelegate(object ActiveObject, object value);
}
