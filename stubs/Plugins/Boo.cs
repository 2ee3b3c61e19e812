// Small working replacement for the Boo and UnityScript runtime helpers that the scripts call.
using System;
using System.Collections;

namespace Boo.Lang
{
    public class Hash : Hashtable
    {
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static string op_Addition(string lhs, object rhs)
        {
            return lhs + rhs;
        }

        public static object Coerce(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, toType);
        }

        public static bool EqualityOperator(object lhs, object rhs)
        {
            return lhs == null ? rhs == null : lhs.Equals(rhs);
        }
    }
}

namespace UnityScript.Lang
{
    public static class UnityBuiltins
    {
        public static int parseInt(double value)
        {
            return (int)value;
        }

        public static int parseInt(string value)
        {
            return int.Parse(value);
        }
    }
}
