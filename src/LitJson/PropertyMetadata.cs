/*
 * Groups a reflected member, a flag marking it as a field, and its type.
 */
using System;
using System.Reflection;

namespace LitJson
{
    struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}
