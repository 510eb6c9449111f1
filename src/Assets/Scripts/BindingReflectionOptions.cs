/*
 * Resolves a dotted member path on an object to a public field or property, then reads or writes
 * that member as text. Get takes the first path segment and looks for a field of that name, then a
 * property. It then recurses into that member's current value with the rest of the path, returning
 * null as soon as a segment is not found. The result holds the final member and its owning object,
 * so GetValue and SetValue act on the owner of the last segment.
 */
using System.Reflection;

using UnityEngine;

public class BindingReflectionOptions
{
    public FieldInfo Field;
    public PropertyInfo Property;

    public object Parent;

    public static BindingReflectionOptions Get(object Obj, string Value)
    {
        BindingReflectionOptions B = new BindingReflectionOptions();
        B.Parent = Obj;
        System.Type SS = Obj.GetType();
        string Children = string.Empty;
        // Only the first dot is split here, for example "a.b.c" becomes Value "a" with Children
        // "b.c", and recursion handles the rest.
        int t = Value.IndexOf(".");
        if(t > -1)
        {
            Children = Value.Substring(t+1);
            Value = Value.Substring(0, t);
            Debug.LogWarning("Attempting To Locate Member " + Value + " With Children " + Children);
        }
        FieldInfo[] FieldList = SS.GetFields();
        foreach (FieldInfo P in FieldList)
        {
            if (P.Name == Value)
            {
                B.Field = P;
                break;
            }
        }

        if (B.Field == null)
        {
            PropertyInfo[] PropertyList = SS.GetProperties();
            foreach (PropertyInfo P in PropertyList)
            {
                if (P.Name == Value)
                {
                    B.Property = P;
                    break;
                }
            }
        }
        
        if (B.Field == null && B.Property == null)
        {
            return null;
        } else if(Children != string.Empty){
            if(B.Field != null)
            {
                // The recursive call works on the member's value at this moment, so the returned
                // Parent is that object rather than the original one.
                return Get(B.Field.GetValue(Obj), Children);
                
            } else {
                return Get(B.Property.GetValue(Obj, null), Children);
            }
        }
        return B;
    }

    /// <summary>
    /// Delegates to BindingDetail's conversion so both binders turn text into values by the same
    /// rules.
    /// </summary>
    public static object GetCompatibleObject(System.Type T, string S)
    {
        return BindingDetail.GetCompatibleObject(T, S);
    }

    public string GetValue()
    {
        if (Field != null)
        {
            return Field.GetValue(Parent).ToString();
        }
        return Property.GetValue(Parent, null).ToString();
    }

    public void SetValue(string S)
    {
        if (Field != null)
        {
            Field.SetValue(Parent, GetCompatibleObject(Field.FieldType, S));
        }
        else
        {
            Property.SetValue(Parent, GetCompatibleObject(Property.PropertyType, S), null);
        }
    }
}
