/*
 * Holds the Type objects for DynamicColumnAttribute and DynamicEntity in static read-only fields.
 */
using System;

namespace Dorsavo.DataEntity
{
    internal static class TypeCache
    {
        public static readonly Type DYNAMICCOLUMN_ATTRIBUTE_TYPE = typeof(DynamicColumnAttribute);
        public static readonly Type DYNAMICENTITY_TYPE = typeof(DynamicEntity);
    }
}
