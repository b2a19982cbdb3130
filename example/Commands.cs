/*
 * Parses typed command lines and acts on the scene. Run strips a # comment, splits the line on
 * whitespace and passes the words to Execute, which dispatches on the first word. Commands look
 * objects up through Find and Require, then drive hands, send trigger or collision messages, fill
 * chambers or write component members through reflection. SetMember converts the remaining words
 * to the member's type, and resolves object references and arrays or lists of them through
 * Reference. Show, Describe and Format print an object tree with each component's simple public
 * values. The exception types that bad input raises become one error line in Run, so a missing
 * word or a bad number never ends the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FistVR;
using UnityEngine;

/// <summary>
/// The typed commands: a player's hands, moves, physics contacts and the inspector's edits.
/// </summary>
public partial class Scene
{
    /// <summary>
    /// Runs one command line; # starts a comment. A mistake prints one error line.
    /// </summary>
    public void Run(string line)
    {
        // Everything from the first # onward is dropped before splitting. A null separator array
        // splits on any whitespace, and RemoveEmptyEntries makes runs of spaces count as one, so
        // 'grab  left ball # note' gives three words.
        int hash = line.IndexOf('#');
        string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // A blank line or a line holding only a comment does nothing.
        if (words.Length == 0)
        {
            return;
        }
        // A command with too few words throws IndexOutOfRangeException when it reads w[n].
        // Unparsable numbers throw FormatException or OverflowException. Other exception types are
        // not caught and pass out of Run.
        try
        {
            Execute(words);
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
            Console.WriteLine("error: " + e.Message);
        }
    }

    private void Execute(string[] w)
    {
        switch (w[0])
        {
            case "tick":
                // 'tick 5' calls FrameLoop.Step five times and 'tick' alone calls it once. A count
                // of zero or less runs no steps.
                for (int i = w.Length > 1 ? int.Parse(w[1]) : 1; i > 0; i--)
                {
                    FrameLoop.Step();
                }
                break;
            case "grab":
                // Grab's result only chooses the printed wording; a refused grab is not an error.
                FVRInteractiveObject target = Require<FVRInteractiveObject>(w[2]);
                Console.WriteLine("[" + w[1] + "] " + (Hand(w[1]).Grab(target) ? "grabs " : "cannot grab ") + target.name);
                break;
            case "release":
                Hand(w[1]).Release();
                break;
            case "tap":
                Require<FVRInteractiveObject>(w[2]).SimpleInteraction(Hand(w[1]));
                break;
            case "input":
                // Writes one member of the hand's Input object through the same conversion as
                // 'set', e.g. 'input right TriggerFloat 1'.
                SetMember(Hand(w[1]).Input, w[2], w.Skip(3).ToArray());
                break;
            case "streamlined":
                // Any word other than 'on' turns streamlined mode off.
                Hand(w[1]).IsInStreamlinedMode = w[2] == "on";
                break;
            case "move":
                Transform t = Find(w[1]).transform;
                // The position is assigned before the angles are read, so a command with more than
                // three numbers but fewer than six reports an error after the object has already
                // moved.
                t.localPosition = new Vector3(Number(w[2]), Number(w[3]), Number(w[4]));
                if (w.Length > 5)
                {
                    t.localEulerAngles = new Vector3(Number(w[5]), Number(w[6]), Number(w[7]));
                }
                break;
            case "enter":
            case "stay":
            case "exit":
                // The command word is capitalised to form the message name: 'enter' becomes
                // OnTriggerEnter, 'stay' OnTriggerStay and 'exit' OnTriggerExit. The second
                // object's Collider is the argument.
                Find(w[1]).SendMessage("OnTrigger" + char.ToUpper(w[0][0]) + w[0].Substring(1), Require<Collider>(w[2]));
                break;
            case "hit":
                // The collider defaults to 'wall' when no third word is given.
                Collider other = Require<Collider>(w.Length > 3 ? w[3] : "wall");
                // The one number becomes the y component of the Vector3 given to the Collision,
                // with x and z zero, so 'hit ball 3' passes (0, 3, 0) with the wall's collider.
                Find(w[1]).SendMessage("OnCollisionEnter", new Collision(other, new Vector3(0f, Number(w[2]), 0f)));
                break;
            case "belt":
                // 'on' assigns the scene's single quick-belt slot; any other word passes null.
                Require<FVRPhysicalObject>(w[1]).SetQuickBeltSlot(w[2] == "on" ? m_belt : null);
                break;
            case "chambers":
                SetChambers(Find(w[1]), w[2]);
                break;
            case "set":
                // For example, 'set laredo RoundType a45_Colt' writes the enum field on the first
                // component that has a settable RoundType.
                SetComponentMember(Find(w[1]), w[2], w.Skip(3).ToArray());
                break;
            case "show":
                Show(Find(w[1]).transform, "");
                break;
            default:
                throw new ArgumentException("unknown command '" + w[0] + "'");
        }
    }

    /// <summary>
    /// Finds a live object by name anywhere in the scene, or by a path such as laredo/Trigger.
    /// </summary>
    public GameObject Find(string path)
    {
        string[] names = path.Split('/');
        // Only the first name is matched against FrameLoop.Objects, and the first match wins when
        // names repeat.
        GameObject found = FrameLoop.Objects.FirstOrDefault(go => go.name == names[0]);
        for (int i = 1; i < names.Length && found != null; i++)
        {
            // Each later name is searched among all descendants, inactive ones included, not only
            // direct children. GetComponentsInChildren also returns the object's own Transform, so
            // a segment can match the current object again.
            found = found.transform.GetComponentsInChildren<Transform>(true).Select(c => c.gameObject).FirstOrDefault(go => go.name == names[i]);
        }
        // A missing segment leaves found null, which also stops the loop early. The error names
        // the whole path.
        if (found == null)
        {
            throw new ArgumentException("no object named '" + path + "'");
        }
        return found;
    }

    /// <summary>
    /// Turns a missing component into an error line here, instead of a null reference later in the
    /// command.
    /// </summary>
    private T Require<T>(string path)
    {
        T component = Find(path).GetComponent<T>();
        if (component == null)
        {
            throw new ArgumentException(path + " has no " + typeof(T).Name);
        }
        return component;
    }

    /// <summary>
    /// A hand is any object carrying an FVRViveHand, so 'left' and 'right' are ordinary object
    /// names.
    /// </summary>
    private FVRViveHand Hand(string name)
    {
        return Require<FVRViveHand>(name);
    }

    private static float Number(string text)
    {
        // The invariant culture makes '.' the decimal separator on every machine, so '0.5' parses
        // as one half whatever the locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The pattern gives one letter per chamber: F is full and unspent, S is full and spent, and E
    /// is empty. 'FFSEE' on the five-chamber cylinder gives two live rounds, one spent round and
    /// two empty chambers.
    /// </summary>
    private static void SetChambers(GameObject go, string pattern)
    {
        RevolvingShotgun shotgun = go.GetComponent<RevolvingShotgun>();
        Revolver revolver = go.GetComponent<Revolver>();
        Speedloader loader = go.GetComponent<Speedloader>();
        // A RevolvingShotgun's chambers take precedence over a Revolver's, and the Speedloader is
        // used only when neither is present. With none of the three the count is 0, and because
        // the pattern word is never empty, the command then always fails.
        FVRFireArmChamber[] chambers = shotgun != null ? shotgun.Chambers : (revolver != null ? revolver.Chambers : null);
        int count = chambers != null ? chambers.Length : (loader != null ? loader.Chambers.Count : 0);
        // Trim removes F, S and E from both ends, so any other letter remains. 'FXF' trims to 'X'
        // and is rejected, and lowercase letters are rejected too.
        if (pattern.Length != count || pattern.Trim('F', 'S', 'E').Length > 0)
        {
            throw new ArgumentException(go.name + " takes " + count + " letters of F, S and E");
        }
        for (int i = 0; i < count; i++)
        {
            bool full = pattern[i] != 'E';
            bool spent = pattern[i] == 'S';
            if (chambers != null)
            {
                chambers[i].IsFull = full;
                chambers[i].IsSpent = spent;
            }
            else
            {
                loader.Chambers[i].IsLoaded = full;
                loader.Chambers[i].IsSpent = spent;
            }
        }
    }

    private void SetComponentMember(GameObject go, string member, string[] values)
    {
        // Components are tried in GetComponents order, and only the first one that has a settable
        // member of that name is written.
        foreach (Component c in go.GetComponents<Component>())
        {
            if (Member(c.GetType(), member) != null)
            {
                SetMember(c, member, values);
                return;
            }
        }
        throw new ArgumentException(go.name + " has no field " + member);
    }

    /// <summary>
    /// A public field or property, or a private field the inspector shows.
    /// </summary>
    private static MemberInfo Member(Type type, string name)
    {
        // NonPublic lets private fields be found, but such a field is accepted only when it
        // carries SerializeField. GetField does not return private fields declared on a base
        // class, so those are never found.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo field = type.GetField(name, flags);
        if (field != null && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
        {
            return field;
        }
        // A field that fails the test falls through to this lookup, which accepts only public
        // instance properties that have a setter.
        PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
        return property != null && property.CanWrite ? property : null;
    }

    private void SetMember(object target, string name, string[] values)
    {
        MemberInfo member = Member(target.GetType(), name);
        if (member == null)
        {
            throw new ArgumentException(target.GetType().Name + " has no field " + name);
        }
        FieldInfo field = member as FieldInfo;
        Type type = field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
        // The element type of a T[] or List<T> field.
        Type element = type.IsArray ? type.GetElementType() : (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null);
        object value;
        // The checks run in this order. Numbers, bools and enums read only the first word and
        // ignore any extra words, a Vector3 needs three words, and a string joins all remaining
        // words with single spaces.
        if (type == typeof(bool))
        {
            value = bool.Parse(values[0]);
        }
        else if (type == typeof(int))
        {
            value = int.Parse(values[0]);
        }
        else if (type == typeof(float))
        {
            value = Number(values[0]);
        }
        else if (type == typeof(string))
        {
            value = string.Join(" ", values);
        }
        else if (type.IsEnum)
        {
            // Enum names are matched case-insensitively, so 'a45_colt' works as well as
            // 'a45_Colt'.
            value = Enum.Parse(type, values[0], true);
        }
        else if (type == typeof(Vector2))
        {
            value = new Vector2(Number(values[0]), Number(values[1]));
        }
        else if (type == typeof(Vector3))
        {
            value = new Vector3(Number(values[0]), Number(values[1]), Number(values[2]));
        }
        else if (values[0] == "none" && !type.IsValueType)
        {
            value = null;
        }
        else if (IsObjectReference(type))
        {
            // A single GameObject or Component member takes the first word as an object path.
            value = Reference(type, values[0]);
        }
        else if (IsObjectReference(element))
        {
            Array items = Array.CreateInstance(element, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                items.SetValue(Reference(element, values[i]), i);
            }
            // Each word is one path. For a list, the filled array is passed to the List<T>
            // constructor that copies an IEnumerable<T>, e.g. 'set laredo meshesToHideWhenEmpty
            // CylinderMesh ReloadMesh'.
            value = type.IsArray ? items : Activator.CreateInstance(type, items);
        }
        else
        {
            throw new ArgumentException(name + " cannot be set from a command");
        }
        if (field != null)
        {
            field.SetValue(target, value);
        }
        else
        {
            ((PropertyInfo)member).SetValue(target, value);
        }
    }

    private static bool IsObjectReference(Type type)
    {
        // Assets such as Sprite or Material are neither GameObject nor Component, so they cannot
        // be set by name.
        return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
    }

    /// <summary>
    /// The named object, or its first component of the given type.
    /// </summary>
    private object Reference(Type type, string path)
    {
        GameObject go = Find(path);
        // IsInstanceOfType also accepts subclasses, so a Collider member takes the first component
        // that is a Collider or derives from it.
        return type == typeof(GameObject) ? go : go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
    }

    private static void Show(Transform t, string indent)
    {
        GameObject go = t.gameObject;
        // Objects print depth-first: a line for the object, its non-Transform components indented
        // two more spaces, then each child indented four spaces further.
        Console.WriteLine(indent + go.name + " active=" + go.activeSelf + " layer=" + go.layer + " pos=" + t.position + " local=" + t.localPosition + " euler=" + t.localEulerAngles);
        foreach (Component c in go.GetComponents<Component>())
        {
            if (!(c is Transform))
            {
                Console.WriteLine(indent + "  " + c.GetType().Name + ":" + Describe(c));
            }
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Show(t.GetChild(i), indent + "    ");
        }
    }

    /// <summary>
    /// The public fields and properties of simple type; reading a renderer's material would give
    /// it its own copy, so only its shared material is shown.
    /// </summary>
    private static string Describe(Component c)
    {
        string text = "";
        // The walk goes from the component's own class up to, but not including, Component.
        // DeclaredOnly lists each level's members once, and members declared on Component or above
        // are never shown.
        for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
        {
            foreach (MemberInfo m in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                object value;
                if (m is FieldInfo)
                {
                    value = ((FieldInfo)m).GetValue(c);
                }
                else if (m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length == 0 && m.Name != "material")
                {
                    value = ((PropertyInfo)m).GetValue(c);
                }
                else
                {
                    continue;
                }
                string shown = Format(value);
                // Members whose values Format cannot show are left out entirely.
                if (shown != null)
                {
                    text += " " + m.Name + "=" + shown;
                }
            }
        }
        return text;
    }

    private static string Format(object value)
    {
        if (value == null)
        {
            return "null";
        }
        if (value is float)
        {
            // '0.###' keeps at most three decimals and drops trailing zeros, so 1.70004 prints 1.7
            // and 0.15 prints 0.15.
            return ((float)value).ToString("0.###", CultureInfo.InvariantCulture);
        }
        // Checked before the general Unity object case, because a Material is also a
        // UnityEngine.Object.
        if (value is Material)
        {
            Material material = (Material)value;
            return "'" + material.name + "' offset " + material.GetTextureOffset("_MainTex");
        }
        if (value is UnityEngine.Object)
        {
            return "'" + ((UnityEngine.Object)value).name + "'";
        }
        if (value is string || value is bool || value is int || value is Enum || value is Vector2 || value is Vector3)
        {
            return value is string ? "'" + value + "'" : value.ToString();
        }
        // Strings are also IEnumerable but are returned above. A collection is shown only when
        // every item is a Unity object; an empty one passes All and prints []. Any other
        // collection makes the member hidden.
        IEnumerable list = value as IEnumerable;
        if (list != null && list.Cast<object>().All(item => item is UnityEngine.Object))
        {
            return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
        }
        return null;
    }
}
