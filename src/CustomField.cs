/*
 * Attribute that attaches a free-text Statement to any field or property.
 */
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class CustomField : Attribute
{
    public CustomField(){}

    public string Statement { get; set; }
}
