using System;
using System.Text;
using System.Collections;
using System.IO;


namespace Norvivel.ObjectPack
{
    /// <summary>
    /// オブジェクトマッパー用ハッシュテーブルとリスト生成器
    /// </summary>
    public sealed class CollectionMapper : IObjectMapper
    {
        /// <summary>
        /// マッピング用ハッシュテーブル生成
        /// </summary>
        /// <param name="target">格納先生成器</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>生成した器</returns>
        public object CreateObject(object target, string propertyName)
        {
            // Hashtable.Add throws on a key seen twice, so an object with a duplicate key fails to
            // decode instead of keeping either value.
            return new System.Collections.Hashtable();
        }

        /// <summary>
        /// ハッシュテーブルにマッピング
        /// </summary>
        /// <param name="target">マッピング先</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <param name="propertyValue">プロパティ値</param>
        public void SetProperty(object target, string propertyName, object propertyValue)
        {
            ((System.Collections.Hashtable)target).Add(propertyName, propertyValue);
        }

        /// <summary>
        /// マッピング用リスト生成
        /// </summary>
        /// <param name="target">格納先生成器</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>生成したリスト</returns>
        public object CreateArray(object target, string propertyName)
        {
            // Array elements stay in input order in the ArrayList.
            return new System.Collections.ArrayList();
        }

        /// <summary>
        /// リストにマッピング
        /// </summary>
        /// <param name="target">マッピング先</param>
        /// <param name="element">要素</param>
        public void AddElement(object target, object element)
        {
            ((System.Collections.ArrayList)target).Add(element);
        }
    }

    /// <summary>
    /// JSONオブジェクト変換器
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// JSONオブジェクトを指定データー型に変換
        /// </summary>
        /// <typeparam name="T">データー型</typeparam>
        /// <param name="jsonString">JSON文字列</param>
        /// <returns>指定型のオブジェクト</returns>
        public static T Decode<T>(String jsonString) where T : new()
        {
            // The new() constraint lets ReflectionMapper<T> be built for T, and the decoded root
            // is cast to T.
            return (T)new JsonDecoder(jsonString, new ReflectionMapper<T>()).Decode();
        }

        /// <summary>
        /// JSONオブジェクトリーダーを指定データー型に変換
        /// </summary>
        /// <typeparam name="T">データー型</typeparam>
        /// <param name="reader">JSONオブジェクトリーダー</param>
        /// <returns>指定型のオブジェクト</returns>
        public static T Decode<T>(TextReader reader) where T : new()
        {
            return (T)new JsonDecoder(reader, new ReflectionMapper<T>()).Decode();
        }

        /// <summary>
        /// JSONオブジェクトをオブジェクトに変換
        /// </summary>
        /// <param name="jsonString">JSON文字列</param>
        /// <returns>オブジェクト</returns>
        public static object Decode(String jsonString)
        {
            // Untyped decoding gives a Hashtable for each object and an ArrayList for each array.
            return new JsonDecoder(jsonString, new CollectionMapper()).Decode();
        }

        /// <summary>
        /// JSONオブジェクトリーダーをオブジェクトに変換
        /// </summary>
        /// <param name="reader">JSONオブジェクトリーダー</param>
        /// <returns>オブジェクト</returns>
        public static object Decode(TextReader reader)
        {
            return new JsonDecoder(reader, new CollectionMapper()).Decode();
        }

        /// <summary>
        /// オブジェクト(ハッシュテーブル or リスト含む)をJSONオブジェクトに変換
        /// </summary>
        /// <param name="obj">オブジェクト</param>
        /// <returns>JSONオブジェクト</returns>
        public static String Encode(object obj)
        {
            StringBuilder builder = new StringBuilder();
            // The encoder writes through a StringWriter straight into builder, so the text is
            // complete once Encode returns.
            new JsonEncoder(new StringWriter(builder)).Encode(obj);
            return builder.ToString();
        }
    }
}
