/*
 * Writes a string value into a named public field or property of a target component by reflection,
 * converting the text to that member's type. The first SetValue call searches fields and then
 * properties by exact name and caches the match. It also records the member's current value as
 * ErrorValue if ErrorValue is still empty. Later calls reuse the cached member directly. When no
 * member matches, the owning behaviour is disabled and every candidate member name is logged.
 */
using System.Reflection;

using UnityEngine;

[System.Serializable]
public class BindingDetail
{
    public MonoBehaviour Parent;
    public Component Target;
    public string Property;

    public FieldInfo TargetField;
    public PropertyInfo TargetProperty;

    public string ErrorValue = string.Empty;

    /// <summary>
    /// Converts text to type T. Bad float or int text falls back to 0, while a failed short parse
    /// returns an empty string through the outer catch. Bool is true only for "yes", "on" or "1" in
    /// any letter case, so "true" gives false. Any other type gets the text back unchanged.
    /// </summary>
    public static object GetCompatibleObject(System.Type T, string S)
    {
        try {
            if(T == typeof(string))
            {
                return S;
            }
            if(T == typeof(float))
            {
                try {
                    return float.Parse(S);
                } catch
                {
                    return 0f;
                }
            }
            if(T == typeof(int))
            {
                try {
                    return int.Parse(S);
                } catch
                {
                    return 0;
                }
            }
            if(T == typeof(short))
            {
                return short.Parse(S);
            }
            if (T == typeof(bool))
            {
		bool B = false;
                S = S.ToLower();
                if (S == "yes" || S == "on" || S == "1")
                    B = true;
                return B;
            }

            return S;
        } catch
        {
            return string.Empty;
        }
    }

    public void SetValue(string S)
    {
        // No member is cached yet, so this is the first call and the lookup happens now.
        if (TargetField == null && TargetProperty == null)
        {
            System.Type SS = Target.GetType();

            // GetFields and GetProperties with no binding flags return only public members, so a
            // private member name can never match.
            FieldInfo[] FieldList = SS.GetFields();
            bool Found = false;
            foreach (FieldInfo P in FieldList)
            {
                if (P.Name == Property)
                {
                    Found = true;
                    TargetField = P;
                    if(ErrorValue == string.Empty)
                        ErrorValue = P.GetValue(Target).ToString();
                    P.SetValue(Target, GetCompatibleObject(P.FieldType, S));
                    break;
                }
            }

            // Properties are searched even after a field has matched, and Found stays true from
            // that earlier match.
            PropertyInfo[] PropertyList = SS.GetProperties();
            foreach (PropertyInfo P in PropertyList)
            {
                if (P.Name == Property)
                {
                    Found = true;
                    TargetProperty = P;
                    if (ErrorValue == string.Empty)
                        ErrorValue = P.GetValue(Target, null).ToString();
                    P.SetValue(Target, GetCompatibleObject(P.PropertyType, S), null);
                    break;
                }
            }

            if (!Found)
            {
                // Disabling the parent behaviour leaves both cached members null, so any later
                // call would repeat this search.
                Parent.enabled = false;
                string Fields = string.Empty;
                foreach (FieldInfo P in FieldList)
                {
                    if (Fields != string.Empty)
                        Fields += "\n";
                    Fields += P.Name;
                }
                foreach (PropertyInfo P in PropertyList)
                {
                    if (Fields != string.Empty)
                        Fields += "\n";
                    Fields += P.Name;
                }
                Debug.Log("Unable To Find Matching Property - Binding Disabled On " + Parent.gameObject.name);
                Debug.Log("Candidates Are: " + Fields);
            }
        } else
        {
            // When both are cached, the property wins over the field.
            if(TargetProperty != null)
            {
                TargetProperty.SetValue(Target, GetCompatibleObject(TargetProperty.PropertyType, S), null);
            } else {
                TargetField.SetValue(Target, GetCompatibleObject(TargetField.FieldType, S));
            }
        }
    }
}
