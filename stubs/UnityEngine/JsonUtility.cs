// Stand-in for Unity's UnityEngine.JsonUtility (Unity's field rules, handed to Newtonsoft.Json through a contract resolver), written from how src/ calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, UnityJson.Settings(UnityJson.Mode.InstanceId));
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			return JsonConvert.DeserializeObject(json, type, UnityJson.Settings(UnityJson.Mode.InstanceId));
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			if (string.IsNullOrEmpty(json)) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, UnityJson.Settings(UnityJson.Mode.InstanceId));
		}
	}

	/// <summary>Unity's serialization rules: which fields of which types are serialized.</summary>
	internal static class SerializationRules
	{
		private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();
		private static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

		internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		internal static bool IsEngineBase(Type t) =>
			t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);

		/// <summary>A type written by the engine stand-in (not by the game): all its fields are state.</summary>
		internal static bool IsEngineType(Type t) => t.Assembly == EngineAssembly;

		/// <summary>Serialized fields of t: public or [SerializeField], not [NonSerialized], not readonly/const, serializable type; base classes first.</summary>
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out var cached)) return cached;
			}
			var levels = new List<Type>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) levels.Add(t);
			levels.Reverse();
			var list = new List<FieldInfo>();
			var names = new HashSet<string>();
			foreach (Type t in levels)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
					bool marked = f.IsDefined(typeof(SerializeField), true);
					if (!f.IsPublic && !marked) continue;
					if (!IsSerializableFieldType(f.FieldType)) continue;
					if (!names.Add(f.Name)) continue;
					list.Add(f);
				}
			}
			lock (s_Fields) s_Fields[type] = list;
			return list;
		}

		internal static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsListType(t) ? t.GetGenericArguments()[0] : null;

		internal static bool IsSerializableFieldType(Type t)
		{
			if (t.IsArray)
			{
				if (t.GetArrayRank() != 1) return false;
				Type e = t.GetElementType();
				return !e.IsArray && !IsListType(e) && IsSerializableValueType(e);
			}
			if (IsListType(t))
			{
				Type e = t.GetGenericArguments()[0];
				return !e.IsArray && !IsListType(e) && IsSerializableValueType(e);
			}
			return IsSerializableValueType(t);
		}

		private static bool IsSerializableValueType(Type t)
		{
			lock (s_Serializable)
			{
				if (s_Serializable.TryGetValue(t, out bool ok)) return ok;
			}
			bool r = Compute(t);
			lock (s_Serializable) s_Serializable[t] = r;
			return r;
		}

		private static bool Compute(Type t)
		{
			if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
			if (t == typeof(string) || t.IsEnum) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsPointer || t.IsByRef || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericTypeDefinition || t.ContainsGenericParameters) return false;
			string ns = t.Namespace ?? "";
			if (ns == "System" || ns.StartsWith("System.")) return false;
			if (typeof(IDictionary).IsAssignableFrom(t)) return false;
			if (t.Assembly == EngineAssembly) return true;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		/// <summary>Fields to copy when cloning an object of type t: every field on engine-side levels, serialized fields on the game's levels.</summary>
		internal static List<FieldInfo> CloneFields(Type type)
		{
			var list = new List<FieldInfo>();
			var levels = new List<Type>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) levels.Add(t);
			levels.Reverse();
			List<FieldInfo> serialized = null;
			foreach (Type t in levels)
			{
				if (t.Assembly == EngineAssembly)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral) list.Add(f);
				}
				else
				{
					serialized ??= SerializedFields(type);
					foreach (FieldInfo f in serialized)
						if (f.DeclaringType == t) list.Add(f);
				}
			}
			return list;
		}
	}

	/// <summary>Newtonsoft settings that follow Unity's serializer.</summary>
	internal static class UnityJson
	{
		internal enum Mode { InstanceId, AssetAddress }

		private static readonly JsonSerializerSettings s_InstanceId = Make(Mode.InstanceId);
		private static readonly JsonSerializerSettings s_Asset = Make(Mode.AssetAddress);

		internal static JsonSerializerSettings Settings(Mode mode) => mode == Mode.InstanceId ? s_InstanceId : s_Asset;

		private static JsonSerializerSettings Make(Mode mode)
		{
			return new JsonSerializerSettings
			{
				ContractResolver = new UnityContractResolver(mode),
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				TypeNameHandling = TypeNameHandling.None,
				FloatParseHandling = FloatParseHandling.Double,
				MaxDepth = 64,
			};
		}
	}

	internal sealed class UnityContractResolver : DefaultContractResolver
	{
		private readonly UnityObjectRefConverter m_RefConverter;

		public UnityContractResolver(UnityJson.Mode mode)
		{
			m_RefConverter = new UnityObjectRefConverter(mode);
		}

		/// <summary>
		/// A list, array, primitive or string passed straight to ToJson or FromJson gets
		/// Newtonsoft's own contract here, so "[1,2]" or a bare value is written and read back.
		/// Unity's JsonUtility writes "{}" for these and rejects JSON that is not an object.
		/// </summary>
		protected override JsonContract CreateContract(Type objectType)
		{
			// Lists and arrays stay arrays; everything else that is not a primitive is an object of fields.
			if (objectType.IsArray || SerializationRules.IsListType(objectType) || objectType.IsPrimitive || objectType == typeof(string) || objectType.IsEnum
				|| (Nullable.GetUnderlyingType(objectType) != null))
				return base.CreateContract(objectType);
			// A dictionary given straight to ToJson is written here as a JSON object of its
			// entries, whereas Unity's JsonUtility writes "{}". Dictionary-typed fields are still
			// left out, because SerializedFields skips them.
			if (typeof(IDictionary).IsAssignableFrom(objectType) || typeof(Delegate).IsAssignableFrom(objectType))
				return base.CreateContract(objectType);
			string ns = objectType.Namespace ?? "";
			if ((ns == "System" || ns.StartsWith("System.")) && !objectType.IsGenericType)
				return base.CreateContract(objectType);
			JsonObjectContract c = CreateObjectContract(objectType);
			if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
			{
				Type t = objectType;
				c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(t);
				c.DefaultCreatorNonPublic = false;
			}
			return c;
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			if (SerializationRules.IsEngineType(objectType) && objectType.IsValueType)
			{
				// Engine value types (Vector3, Color, Rect...) are their fields.
				foreach (FieldInfo f in objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsLiteral && !f.IsStatic) members.Add(f);
				return members;
			}
			foreach (FieldInfo f in SerializationRules.SerializedFields(objectType)) members.Add(f);
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty p = base.CreateProperty(member, memberSerialization);
			p.Readable = true;
			p.Writable = true;
			Type t = ((FieldInfo)member).FieldType;
			if (typeof(Object).IsAssignableFrom(t)) p.Converter = m_RefConverter;
			else
			{
				Type e = SerializationRules.ElementType(t);
				if (e != null && typeof(Object).IsAssignableFrom(e)) p.ItemConverter = m_RefConverter;
			}
			if (IsAddressableReference(t)) p.Converter = AssetReferenceConverter.Instance;
			if (!typeof(Object).IsAssignableFrom(t) && !t.IsValueType) p.ValueProvider = new UnityNullsValueProvider(p.ValueProvider, t);
			return p;
		}

		private static bool IsAddressableReference(Type t) => typeof(AddressableAssets.AssetReference).IsAssignableFrom(t);
	}

	/// <summary>Unity writes no nulls: a null string is "", a null array or list is [], a null [Serializable] class is its default object.</summary>
	internal sealed class UnityNullsValueProvider : IValueProvider
	{
		private static readonly Dictionary<Type, object> s_Defaults = new Dictionary<Type, object>();
		private readonly IValueProvider m_Inner;
		private readonly Type m_Type;

		public UnityNullsValueProvider(IValueProvider inner, Type type)
		{
			m_Inner = inner;
			m_Type = type;
		}

		public void SetValue(object target, object value) => m_Inner.SetValue(target, value);

		public object GetValue(object target) => m_Inner.GetValue(target) ?? DefaultFor(m_Type);

		private static object DefaultFor(Type t)
		{
			if (t == typeof(string)) return "";
			lock (s_Defaults)
			{
				if (s_Defaults.TryGetValue(t, out object d)) return d;
			}
			object v = null;
			try
			{
				if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (SerializationRules.IsListType(t)) v = Activator.CreateInstance(t);
				else if (!t.IsAbstract && !t.IsInterface)
					v = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
						? Activator.CreateInstance(t, true)
						: RuntimeHelpers.GetUninitializedObject(t);
			}
			catch
			{
				v = null;
			}
			// One shared (never written) default per type; a type that contains itself stops at the loop check.
			lock (s_Defaults) s_Defaults[t] = v;
			return v;
		}
	}

	/// <summary>UnityEngine.Object references inside serialized data: {"instanceID":n} (JsonUtility) or an asset address (data files).</summary>
	internal sealed class UnityObjectRefConverter : JsonConverter
	{
		private readonly UnityJson.Mode m_Mode;

		public UnityObjectRefConverter(UnityJson.Mode mode) { m_Mode = mode; }

		public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var o = value as Object;
			writer.WriteStartObject();
			writer.WritePropertyName("instanceID");
			writer.WriteValue(Object.IsNull(o) ? 0 : o.GetInstanceID());
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JToken tok = JToken.Load(reader);
			Object result = null;
			switch (tok.Type)
			{
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.String:
					string address = (string)tok;
					if (string.IsNullOrEmpty(address)) return null;
					result = AssetRegistry.LoadReference(address, objectType);
					break;
				case JTokenType.Integer:
					result = Object.FindByInstanceID((int)tok);
					break;
				case JTokenType.Object:
					JToken id = tok["instanceID"];
					if (id != null && id.Type == JTokenType.Integer) result = Object.FindByInstanceID((int)id);
					else
					{
						JToken guid = tok["guid"] ?? tok["address"];
						if (guid != null && guid.Type == JTokenType.String) result = AssetRegistry.LoadReference((string)guid, objectType);
					}
					break;
			}
			if (result != null && !objectType.IsInstanceOfType(result))
			{
				if (result is GameObject go && typeof(Component).IsAssignableFrom(objectType)) result = go.GetComponent(objectType);
				else result = null;
			}
			return result;
		}
	}

	/// <summary>Addressables AssetReference fields in data files: the address string.</summary>
	internal sealed class AssetReferenceConverter : JsonConverter
	{
		public static readonly AssetReferenceConverter Instance = new AssetReferenceConverter();

		public override bool CanConvert(Type objectType) => typeof(AddressableAssets.AssetReference).IsAssignableFrom(objectType);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var r = value as AddressableAssets.AssetReference;
			writer.WriteStartObject();
			// Only the GUID is written, and ReadJson rebuilds the reference from that key alone.
			// The Addressables AssetReference also serializes sub-object name and type fields, and
			// those are lost on a round trip through this stub.
			writer.WritePropertyName("m_AssetGUID");
			writer.WriteValue(r?.AssetGUID ?? "");
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JToken tok = JToken.Load(reader);
			string key = null;
			if (tok.Type == JTokenType.String) key = (string)tok;
			else if (tok.Type == JTokenType.Object) key = (string)(tok["m_AssetGUID"] ?? tok["address"] ?? tok["key"]);
			if (tok.Type == JTokenType.Null) return null;
			return Activator.CreateInstance(objectType, key ?? "");
		}
	}
}
