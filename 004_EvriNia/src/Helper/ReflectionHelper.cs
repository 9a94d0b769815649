using System;

namespace EvriNia.Helper
{
	public class ReflectionHelper
	{
		///<summary>
		///Has attribute what should be false otherwise returns in most cases bad results
		///</summary>
		///<param name="type">type of class tested with attribute</param>
		///<param name="attribute">type of attribute</param>
		public static bool TypeHasAttribute(Type type, Type attribute)
		{
			// inherit is false: only attributes declared on this type count, so an attribute on a
			// base class gives false.
			return type.IsDefined(attribute, false);
		}

		///<summary>
		///Has attribute what should be false otherwise returns in most cases bad results
		///</summary>
		///<typeparam name="TAttribute">Type of attribute</typeparam>
		///<param name="type">Type of class tested with attribute</param>
		public static bool TypeHasAttribute<TAttribute>(Type type) where TAttribute : Attribute
		{
			// The constraint allows only attribute types.
			return TypeHasAttribute(type, typeof(TAttribute));
		}
	}
}
