using System;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Turns text stored by the additional parameters back into a value of the asked type.
    /// </summary>
    public static class TypeHandling
    {
        public static object Parse(Type type, string value)
        {
            if (type.IsEnum)
                return Enum.Parse(type, value);
            return Convert.ChangeType(value, type);
        }
    }
}
