namespace Norvivel.ObjectPack
{
    /// <summary>
    /// JSONデコード結果の生成器
    /// </summary>
    public interface IObjectMapper
    {
        /// <summary>
        /// オブジェクト生成(target: 格納先, propertyName: 格納するプロパティ名)
        /// </summary>
        object CreateObject(object target, string propertyName);

        /// <summary>
        /// オブジェクトにプロパティを設定
        /// </summary>
        void SetProperty(object target, string propertyName, object propertyValue);

        /// <summary>
        /// リスト生成(target: 格納先, propertyName: 格納するプロパティ名)
        /// </summary>
        object CreateArray(object target, string propertyName);

        /// <summary>
        /// リストに要素を追加
        /// </summary>
        void AddElement(object target, object element);
    }
}
