/*
 * Builds an instance of T and its nested members from loosely typed values, through the
 * IObjectMapper calls. TypeOf chooses each destination type: T for the root, the element type
 * inside a list, otherwise the named public field's type. Array fields are first collected in a
 * List of the element type, which Convert copies into a real array when SetProperty stores it.
 * Unknown names yield null and are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;


namespace Norvivel.ObjectPack
{
    /// <summary>
    /// 指定データー型(public フィールド)へのオブジェクトマッパー
    /// </summary>
    /// <typeparam name="T">ルートのデーター型</typeparam>
    public sealed class ReflectionMapper<T> : IObjectMapper where T : new()
    {
        public object CreateObject(object target, string propertyName)
        {
            Type type = TypeOf(target, propertyName);
            return type == null ? null : Activator.CreateInstance(type);
        }

        public void SetProperty(object target, string propertyName, object propertyValue)
        {
            // A null target or a missing field is skipped silently, so extra keys in the input do
            // not fail.
            FieldInfo field = target == null ? null : target.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                field.SetValue(target, Convert(propertyValue, field.FieldType));
            }
        }

        public object CreateArray(object target, string propertyName)
        {
            // 配列は List に集めて、格納時に配列へ変換する
            Type type = TypeOf(target, propertyName);
            if (type != null && type.IsArray)
            {
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetElementType()));
            }
            return type != null && typeof(IList).IsAssignableFrom(type) ? Activator.CreateInstance(type) : null;
        }

        public void AddElement(object target, object element)
        {
            if (target != null)
            {
                ((IList)target).Add(Convert(element, ElementType(target.GetType())));
            }
        }

        // 格納先の型(ルートは T、リストは要素型、それ以外はフィールド型、不明は null)
        private static Type TypeOf(object target, string propertyName)
        {
            if (target == null)
            {
                // Only a null target with a null name means the root; a null target with a name
                // gives no type.
                return propertyName == null ? typeof(T) : null;
            }
            if (target is IList)
            {
                return ElementType(target.GetType());
            }
            FieldInfo field = target.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
            return field == null ? null : field.FieldType;
        }

        private static Type ElementType(Type listType)
        {
            // List<int> gives int and int[] gives int; a non-generic list falls back to object.
            return listType.IsArray ? listType.GetElementType() : listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsArray && value is IList list)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Nullable targets convert to their underlying type, so a long 3 stored into an int?
            // field goes through ChangeType to int 3. Enums are built from the numeric value with
            // Enum.ToObject.
            return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
