// Stand-in for the game engine's object copying (Object.Instantiate) and for its lookup of script
// types by name (AddComponent(string), GetComponent(string), the view loader).
// A copy of a GameObject takes the whole tree: objects, active states, tags, layers, local
// placement, and each component with its field values. Values copied: numbers, strings, enums,
// structs, engine objects (references into the copied tree point at the copies), arrays and lists
// of these, and [Serializable] classes and the engine's own helper classes (copied in turn). Other references
// (dictionaries, delegates, plain classes) are not copied: the copy keeps what its constructor made,
// as the engine's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SceneCopier
	{
		static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Copy(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
			if (source == null)
			{
				Object plain = (Object)s_memberwiseClone.Invoke(original, null);
				plain.name = original.name + "(Clone)";
				return plain;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> sources = new List<Component>();
			GameObject root = CloneTree(source, null, map, sources);
			foreach (Component c in sources) CopyFields(c, (Component)map[c], map);
			root.m_name = source.m_name + "(Clone)";
			EngineLoop.Sync(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<object, object> map, List<Component> sources)
		{
			GameObject go = new GameObject(source.m_name);
			go.m_activeSelf = source.m_activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			if (parent != null)
			{
				go.transform.m_parent = parent.transform;
				parent.transform.m_children.Add(go.transform);
			}
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component copy = go.AttachNew(c.GetType());
				if (c is Behaviour) ((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
				map[c] = copy;
				sources.Add(c);
			}
			foreach (Transform child in source.transform.m_children)
				CloneTree(child.m_gameObject, go, map, sources);
			return go;
		}

		/// The fields declared below the engine's own base classes.
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					object value;
					if (TryCopy(f.GetValue(from), map, out value)) f.SetValue(to, value);
				}
			}
		}

		static bool TryCopy(object value, Dictionary<object, object> map, out object result)
		{
			result = value;
			if (value == null || value is string) return true;
			Type type = value.GetType();
			if (type.IsValueType) return true;
			object mapped;
			if (value is Object || map.TryGetValue(value, out mapped))
			{
				if (map.TryGetValue(value, out mapped)) result = mapped;
				return true;
			}
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object element;
					if (!TryCopy(source.GetValue(i), map, out element)) return false;
					copy.SetValue(element, i);
				}
				result = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object element;
					if (!TryCopy(item, map, out element)) return false;
					copy.Add(element);
				}
				result = copy;
				return true;
			}
			if ((type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly) && !typeof(Delegate).IsAssignableFrom(type) && !IsSystemType(type))
			{
				object copy = s_memberwiseClone.Invoke(value, null);
				map[value] = copy;
				CopyFields(value, copy, map);
				result = copy;
				return true;
			}
			return false;
		}

		static bool IsSystemType(Type type)
		{
			return type.Assembly == typeof(object).Assembly || (type.Namespace != null && type.Namespace.StartsWith("System"));
		}
	}

	internal static class EngineTypes
	{
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		/// The type of that class name (or full name) in the loaded assemblies, components first.
		internal static Type Find(string name)
		{
			Type found;
			if (s_types.TryGetValue(name, out found)) return found;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
				{
					if (t == null || !IsNamed(t, name)) continue;
					if (found == null || (typeof(Component).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(found))) found = t;
				}
			}
			if (found != null) s_types[name] = found;
			return found;
		}

		internal static bool IsNamed(Type t, string name)
		{
			return t.Name == name || t.FullName == name;
		}
	}
}
