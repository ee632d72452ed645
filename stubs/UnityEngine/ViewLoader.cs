// Stand-in for the game engine's prefab assets: reads a view, Resources/<path>.prefab, into a
// GameObject tree kept out of the scene (Instantiate makes live copies of it).
//
// A view is plain text, one line an object:
//     <path> <Component> <Component> ...
// <path> is the object's path under the root ("pnlMain/btnOk"); "." is the root itself, which is
// named after the file. Objects not listed on a line of their own but named in a path are made
// plain. A component is a type name (engine, UI kit or project script, e.g. UILabel, BoxCollider,
// UISignIn), optionally followed by field values in parentheses:
//     UILabel(text="Sign in", fontSize=20)
// A value is set into the field, or else the settable property, of that name (private ones too):
//     "text"            a string (\" \\ \n escapes); a bare word is a string too (btn_ok)
//     12  0.5  true     numbers and bools; a bare word names an enum value (Center)
//     @pnlMain/btnOk    another object of the view by path ("@." is the root; @"a b/c" quotes a
//                       path with spaces); it gives the
//                       GameObject, its Transform, or its component of the field's type
//     $Atlases/Main     an asset loaded with Resources.Load for the field's type
//     [0 10 0]          the numbers of a Vector2/3/4, Quaternion, Color or Rect; for an array or a
//                       List, its items ([@a @b], ["x" "y"])
//     null
// The pseudo components GameObject(...) and Transform(...) set the object's own values:
//     GameObject(active=false, layer=5, tag=Player)  Transform(localPosition=[0 120 0])
// Lines that are blank or start with '#' are skipped. Example, Resources/prefabs/pnlExample.prefab:
//     # A popup with a title and an OK button.
//     .                 UIPanel ExamplePopup(m_title=@lblTitle, m_btnOk=@btnOk)
//     lblTitle          UILabel(text="Hello", fontSize=24)
//     btnOk             UISprite(spriteName=btn_ok) UIButton BoxCollider(size=[200 40 1])
//     btnOk/lblOk       UILabel(text="OK")
//     pnlMore           GameObject(active=false) Transform(localPosition=[0 -120 0])
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	internal static class ViewLoader
	{
		sealed class Value
		{
			public string text;
			public bool quoted;
			public List<Value> items;
		}

		sealed class Assignment
		{
			public object target;
			public string member;
			public Value value;
			public int line;
		}

		internal static GameObject Load(string file)
		{
			GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file), true);
			List<Assignment> assignments = new List<Assignment>();
			string[] lines = File.ReadAllLines(file);
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				try
				{
					ParseLine(root, line, n + 1, assignments);
				}
				catch (Exception e)
				{
					Debug.LogError(file + ":" + (n + 1) + ": " + e.Message);
				}
			}
			foreach (Assignment a in assignments)
			{
				try
				{
					Assign(root, a);
				}
				catch (Exception e)
				{
					Debug.LogError(file + ":" + a.line + ": " + a.member + ": " + (e.InnerException ?? e).Message);
				}
			}
			return root;
		}

		static void ParseLine(GameObject root, string line, int number, List<Assignment> assignments)
		{
			int pos = 0;
			GameObject go = ObjectAt(root, Word(line, ref pos), true);
			while (SkipSpace(line, ref pos))
			{
				string typeName = Word(line, ref pos);
				object target;
				if (typeName == "GameObject") target = go;
				else if (typeName == "Transform") target = go.transform;
				else
				{
					Type type = EngineTypes.Find(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new FormatException("no component type " + typeName);
					target = go.AttachNew(type);
				}
				if (pos < line.Length && line[pos] == '(')
				{
					pos++;
					while (SkipSpace(line, ref pos) && line[pos] != ')')
					{
						string member = Word(line, ref pos);
						SkipSpace(line, ref pos);
						if (pos >= line.Length || line[pos] != '=') throw new FormatException("'=' expected after " + member);
						pos++;
						SkipSpace(line, ref pos);
						assignments.Add(new Assignment { target = target, member = member, value = ReadValue(line, ref pos), line = number });
						SkipSpace(line, ref pos);
						if (pos < line.Length && line[pos] == ',') pos++;
					}
					if (pos >= line.Length) throw new FormatException("')' expected");
					pos++;
				}
			}
		}

		/// The object at the path under the root, made (with the objects on its way) when asked.
		static GameObject ObjectAt(GameObject root, string path, bool create)
		{
			Transform t = root.transform;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0 || part == ".") continue;
				Transform next = t.Find(part);
				if (next == null)
				{
					if (!create) throw new FormatException("no object " + path + " in the view");
					GameObject child = new GameObject(part, true);
					child.transform.m_parent = t;
					t.m_children.Add(child.transform);
					next = child.transform;
				}
				t = next;
			}
			return t.gameObject;
		}

		static bool SkipSpace(string line, ref int pos)
		{
			while (pos < line.Length && char.IsWhiteSpace(line[pos])) pos++;
			return pos < line.Length;
		}

		/// A bare word or a quoted string, up to a space, '(', ')', ',', '=', '[' or ']'.
		static string Word(string line, ref int pos)
		{
			if (pos < line.Length && line[pos] == '"') return Quoted(line, ref pos);
			int start = pos;
			while (pos < line.Length && !char.IsWhiteSpace(line[pos]) && "(),=[]".IndexOf(line[pos]) < 0) pos++;
			if (pos == start) throw new FormatException("unexpected '" + (pos < line.Length ? line[pos].ToString() : "end of line") + "'");
			return line.Substring(start, pos - start);
		}

		static string Quoted(string line, ref int pos)
		{
			StringBuilder sb = new StringBuilder();
			for (pos++; pos < line.Length && line[pos] != '"'; pos++)
			{
				char c = line[pos];
				if (c == '\\' && pos + 1 < line.Length)
				{
					c = line[++pos];
					if (c == 'n') c = '\n';
				}
				sb.Append(c);
			}
			if (pos >= line.Length) throw new FormatException("unclosed string");
			pos++;
			return sb.ToString();
		}

		static Value ReadValue(string line, ref int pos)
		{
			if (pos < line.Length && line[pos] == '[')
			{
				Value list = new Value { items = new List<Value>() };
				pos++;
				while (SkipSpace(line, ref pos) && line[pos] != ']')
				{
					list.items.Add(ReadValue(line, ref pos));
					SkipSpace(line, ref pos);
					if (pos < line.Length && line[pos] == ',') pos++;
				}
				if (pos >= line.Length) throw new FormatException("']' expected");
				pos++;
				return list;
			}
			if (pos + 1 < line.Length && (line[pos] == '@' || line[pos] == '$') && line[pos + 1] == '"')
			{
				// @"path with spaces": a reference whose path is quoted
				char mark = line[pos++];
				return new Value { text = mark + Quoted(line, ref pos) };
			}
			bool quoted = pos < line.Length && line[pos] == '"';
			return new Value { text = Word(line, ref pos), quoted = quoted };
		}

		static void Assign(GameObject root, Assignment a)
		{
			for (Type t = a.target.GetType(); t != null; t = t.BaseType)
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				FieldInfo f = t.GetField(a.member, flags);
				if (f != null) { f.SetValue(a.target, Convert(root, a.value, f.FieldType)); return; }
				PropertyInfo p = t.GetProperty(a.member, flags);
				if (p != null && p.CanWrite) { p.SetValue(a.target, Convert(root, a.value, p.PropertyType)); return; }
			}
			throw new MissingMemberException(a.target.GetType().Name + " has no field or property " + a.member);
		}

		static object Convert(GameObject root, Value v, Type type)
		{
			if (v.items != null)
			{
				if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
				{
					Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					Array items = Array.CreateInstance(itemType, v.items.Count);
					for (int i = 0; i < items.Length; i++) items.SetValue(Convert(root, v.items[i], itemType), i);
					return type.IsArray ? items : Activator.CreateInstance(type, items);
				}
				object[] numbers = v.items.Select(i => (object)float.Parse(i.text, CultureInfo.InvariantCulture)).ToArray();
				return Activator.CreateInstance(type, numbers);
			}
			string s = v.text;
			if (type == typeof(string) || type == typeof(object)) return v.quoted || s != "null" ? s : null;
			if (!v.quoted && s == "null") return null;
			if (!v.quoted && s.StartsWith("@"))
			{
				GameObject go = ObjectAt(root, s.Substring(1), false);
				if (type == typeof(GameObject) || type == typeof(Object)) return go;
				if (type == typeof(Transform)) return go.transform;
				Component c = go.GetComponent(type);
				if (c == null) throw new FormatException(s + " has no " + type.Name);
				return c;
			}
			if (!v.quoted && s.StartsWith("$")) return Resources.Load(s.Substring(1), type);
			Type underlying = Nullable.GetUnderlyingType(type) ?? type;
			if (underlying.IsEnum) return Enum.Parse(underlying, s, true);
			return System.Convert.ChangeType(s, underlying, CultureInfo.InvariantCulture);
		}
	}
}
