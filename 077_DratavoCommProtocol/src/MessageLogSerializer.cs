/*
 * Turns objects into JSON-like log text by building one dynamic method per type, which appends the
 * object's logged members to a StringBuilder. Serialize and SerializeAs pick the type, and
 * GetOrCreateSerializer returns a cached delegate keyed by the type's full name, building it
 * through CreateSerializer and CreateDynamicPart on first use. The emitted code writes
 * {"name":value,...} for members marked with MessageLogAttribute. Struct values are expanded at
 * emit time by EmitProcessTypeValue, while class-typed members call back into SerializeAsType at
 * run time, so their serializers are built lazily. Text longer than 160 characters is shortened,
 * and collections, arrays and streams appear only as an element type name with a count.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace Dratavo.Comm.Protocol
{
   /// <summary>
   /// This class helps to serialize objects of derived classes of Message class. It allows to serialize class objects without
   /// implementing the theirs ToString() method. Instead of that it uses reflection verify all class (struct) public members
   /// and fields and serialize data into string. 
   /// For providing the type class specific logging which could be performed faster it serializes class objects per classes with the help of IL emitting.
   /// </summary>
   public static class MessageLogSerializer
   {
      /// <summary>
      /// Longer text is cut to its first 157 characters plus "...", so a 200-character string is
      /// logged as exactly 160 characters.
      /// </summary>
      private const int MaxLoggedStringLength = 160;

      /// <summary>
      /// Keyed by Type.FullName. The Lazy wrapper means that when two threads race in GetOrAdd,
      /// only the stored Lazy's Value is used, so each serializer is built and logged once.
      /// </summary>
      private static readonly ConcurrentDictionary<string, Lazy<SerializeObject>> serializers = new ConcurrentDictionary<string, Lazy<SerializeObject>>();

      /// <summary>
      /// Matches the DynamicMethod's parameter list: the emitted IL reads the builder as Ldarg_0
      /// and the object as Ldarg_1.
      /// </summary>
      private delegate void SerializeObject(StringBuilder sb, object obj);

      /// <summary>
      /// Serializes class object having MessageType definition to string.
      /// </summary>
      /// <returns>Serialized string.</returns>
      public static string Serialize(object obj)
      {
         // A null target type makes SerializeAsType use the runtime type of obj.
         return SerializeAs(obj, null);
      }

      /// <summary>
      /// Serializes class object having MessageType definition to string.
      /// </summary>
      /// <returns>Serialized string.</returns>
      public static string SerializeAs(object obj, Type targetType)
      {
         StringBuilder stringBuilder = new StringBuilder(256);
         SerializeAsType(stringBuilder, obj, targetType);
         return stringBuilder.ToString();
      }

      /// <summary>
      /// Emitted IL finds this method by its name "SerializeAsType" through reflection, so renaming
      /// it or changing its parameters breaks every generated serializer at run time. An explicit
      /// targetType wins over the runtime type, and when both are missing the text "null" is
      /// appended.
      /// </summary>
      [Obfuscation(Exclude = true)]
      private static void SerializeAsType(StringBuilder sb, object obj, Type targetType)
      {
         Type type;
         if (targetType != null)
         {
            type = targetType;
         }
         else
         {
            type = obj?.GetType();
         }
         Type type2 = type;
         if (type2 == null)
         {
            sb.Append("null");
         }
         else
         {
            GetOrCreateSerializer(type2)(sb, obj);
         }
      }

      /// <summary>
      /// Emitted IL looks this method up by name with exactly these three parameters. Non-string
      /// values are turned into text with ToString, and a null object or a null ToString result
      /// writes an unquoted "null".
      /// </summary>
      [Obfuscation(Exclude = true)]
      private static void AppendLimitedString(StringBuilder stringBuilder, object obj, bool addQuotes)
      {
         string text = obj switch
         {
            string s => s, 
            _ => obj?.ToString(), 
         };
         if (text == null)
         {
            stringBuilder.Append("null");
            return;
         }
         // Example: a 300-character ToString result becomes its first 157 characters followed by
         // "...", and is then wrapped in quotes only if addQuotes is set.
         if (text.Length > MaxLoggedStringLength)
         {
            text = text.Substring(0, 157) + "...";
         }
         if (addQuotes)
         {
            stringBuilder.Append('"');
         }
         stringBuilder.Append(text);
         if (addQuotes)
         {
            stringBuilder.Append('"');
         }
      }

      private static SerializeObject GetOrCreateSerializer(Type type)
      {
         ConcurrentDictionary<string, Lazy<SerializeObject>> concurrentDictionary = serializers;
         // A null type, or a type whose FullName is null, ends in ArgumentNullException instead of
         // producing a cache entry.
         string text = type?.FullName;
         if (text == null)
         {
            throw new ArgumentNullException("type");
         }
         return concurrentDictionary.GetOrAdd(text, (string t) => new Lazy<SerializeObject>(() => CreateSerializer(type))).Value;
      }

      private static SerializeObject CreateSerializer(Type type)
      {
         Log.Info(string.Format("MessageLogSerializer.CreateSerializer: {0}", type));
         // The name only labels the dynamic method, for example "A.B+C" gives "SerializeA_B_C".
         // Its parameters match the SerializeObject delegate so CreateDelegate can bind it.
         string name = type.FullName.Replace('.', '_').Replace('+', '_');
         DynamicMethod dynamicMethod = new DynamicMethod("Serialize" + name, typeof(void), new Type[2]
         {
            typeof(StringBuilder),
            typeof(object)
         }, typeof(MessageLogSerializer).Module);
         CreateDynamicPart(dynamicMethod.GetILGenerator(), type);
         return (SerializeObject)dynamicMethod.CreateDelegate(typeof(SerializeObject));
      }

      private static void CreateDynamicPart(ILGenerator ilGenerator, Type type)
      {
         // A type that declares its own public parameterless ToString is logged through that
         // method, except bool and MessageHeader. DeclaredOnly means an override inherited from a
         // base class does not count, so such a subclass is logged member by member instead.
         MethodInfo methodInfo = (type != typeof(bool) && type != typeof(MessageHeader)) ? type.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Array.Empty<Type>(), null) : null;
         Type returnType;
         if (methodInfo == null)
         {
            returnType = null;
         }
         else
         {
            returnType = methodInfo.ReturnType;
         }
         if (returnType == typeof(string))
         {
            // Passes the builder, the object as is, and false for addQuotes, so a custom ToString
            // result is never quoted but is still length-limited.
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldarg_1);
            ilGenerator.Emit(OpCodes.Ldc_I4_0);
            ilGenerator.Emit(OpCodes.Call, typeof(MessageLogSerializer).GetMethod("AppendLimitedString", BindingFlags.Static | BindingFlags.NonPublic));
            ilGenerator.Emit(OpCodes.Ret);
            return;
         }
         ilGenerator.Emit(OpCodes.Ldarg_1);
         // Value types arrive boxed in the object argument and are unboxed to their real type
         // before formatting.
         if (type.IsValueType)
         {
            ilGenerator.Emit(OpCodes.Unbox_Any, type);
            EmitProcessTypeValue(ilGenerator, type);
            ilGenerator.Emit(OpCodes.Ret);
            return;
         }
         Label label = ilGenerator.DefineLabel();
         Label label2 = ilGenerator.DefineLabel();
         // Comparing a reference with null through Cgt_Un gives 1 only for a non-null reference,
         // so a null object branches to the "null" text and jumps to the shared return label.
         ilGenerator.Emit(OpCodes.Ldnull);
         ilGenerator.Emit(OpCodes.Cgt_Un);
         ilGenerator.Emit(OpCodes.Brtrue_S, label2);
         EmitProcessString(ilGenerator, "null");
         ilGenerator.Emit(OpCodes.Br, label);
         ilGenerator.MarkLabel(label2);
         ilGenerator.Emit(OpCodes.Ldarg_1);
         // Arrays, ICollection types and streams are summarised as "Name[count]" and the method
         // ends there. The exit label is marked here so the null branch also lands on this return.
         if (EmitIenumerableOnTop(ilGenerator, type))
         {
            ilGenerator.MarkLabel(label);
            ilGenerator.Emit(OpCodes.Ret);
            return;
         }
         // Otherwise EmitIenumerableOnTop leaves the reloaded reference on the stack unused, so it
         // is dropped here.
         ilGenerator.Emit(OpCodes.Pop);
         EmitProcessChar(ilGenerator, '{');
         // Only public instance fields and properties declared by this type itself and marked with
         // MessageLogAttribute are logged. Marked members inherited from base classes are not
         // included.
         MemberInfo[] array = type.FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, (MemberInfo m, object o) => m.IsDefined(typeof(MessageLogAttribute), false), null);
         for (int i = 0; i < array.Length; i++)
         {
            MemberInfo memberInfo = array[i];
            Type type2;
            // Only properties with a parameterless getter are read, which leaves out indexers and
            // write-only properties.
            if (memberInfo is PropertyInfo property && property.GetMethod?.GetParameters().Length == 0)
            {
               type2 = property.PropertyType;
               ilGenerator.Emit(OpCodes.Ldarg_1);
               ilGenerator.Emit(OpCodes.Callvirt, property.GetMethod);
            }
            else if (memberInfo is FieldInfo fi)
            {
               type2 = fi.FieldType;
               ilGenerator.Emit(OpCodes.Ldarg_1);
               ilGenerator.Emit(OpCodes.Ldfld, fi);
            }
            else
            {
               continue;
            }
            MessageLogAttribute customAttribute = memberInfo.GetCustomAttribute<MessageLogAttribute>(false);
            // The attribute's Name replaces the member name as the key, so Name = "id" writes
            // "id": before the value.
            string text = ((customAttribute != null) ? customAttribute.Name : null) ?? memberInfo.Name;
            EmitProcessString(ilGenerator, "\"" + text + "\":");
            Type type3 = customAttribute?.LogAs;
            // When LogAs names a different type, the value is boxed if needed and passed with that
            // type to Extension.ConvertTo. The result is unboxed for value-type targets, so from
            // here on the stack holds a value of the LogAs type.
            if (type3 != null && type3 != type2)
            {
               if (type2.IsValueType)
               {
                  ilGenerator.Emit(OpCodes.Box, type2);
               }
               ilGenerator.Emit(OpCodes.Ldtoken, type3);
               ilGenerator.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle", new Type[1]
               {
                  typeof(RuntimeTypeHandle)
               }));
               ilGenerator.Emit(OpCodes.Call, typeof(Extension).GetMethod("ConvertTo", new Type[2]
               {
                  typeof(object),
                  typeof(Type)
               }));
               if (type3.IsValueType)
               {
                  ilGenerator.Emit(OpCodes.Unbox_Any, type3);
               }
            }
            // LogAsString is handled using the type of the value on the stack, which is the LogAs
            // type when one is given.
            if (customAttribute?.LogAsString == true)
            {
               EmitConvertToStringAndLog(ilGenerator, type3 ?? type2);
            }
            else
            {
               // Custom structs are expanded into nested braces here, and every other type is
               // written through EmitConvertToStringAndLog.
               EmitProcessTypeValue(ilGenerator, type3 ?? type2);
            }
            // A comma goes between members, never after the last one.
            if (i < array.Length - 1)
            {
               EmitProcessChar(ilGenerator, ',');
            }
         }
         EmitProcessChar(ilGenerator, '}');
         ilGenerator.MarkLabel(label);
         ilGenerator.Emit(OpCodes.Ret);
      }

      /// <summary>
      /// These four struct types are treated as single values and written quoted, instead of being
      /// expanded into their fields.
      /// </summary>
      private static bool IsSerializableObject(Type type)
      {
         if (!(type == typeof(DateTime)) && !(type == typeof(DateTimeOffset)) && !(type == typeof(TimeSpan)))
         {
            return type == typeof(Guid);
         }
         return true;
      }

      private static bool IsNullableType(Type type)
      {
         if (type.IsGenericType)
         {
            return type.GetGenericTypeDefinition() == typeof(Nullable<>);
         }
         return false;
      }

      /// <summary>
      /// Expects a value of the given type on the evaluation stack and consumes it. Structs that
      /// are not primitive, enum, Nullable or one of the IsSerializableObject types are stored in a
      /// local and written as {"field":value,...}. Each field is handled by a recursive call at
      /// emit time, so nested structs are unrolled into the generated code.
      /// </summary>
      private static void EmitProcessTypeValue(ILGenerator ilGenerator, Type type)
      {
         if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && !IsSerializableObject(type) && !IsNullableType(type))
         {
            LocalBuilder local = ilGenerator.DeclareLocal(type);
            ilGenerator.Emit(OpCodes.Stloc, local);
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            EmitProcessChar(ilGenerator, '{');
            for (int i = 0; i < fields.Length; i++)
            {
               FieldInfo field = fields[i];
               // Loading the local's address lets Ldfld read each field straight from the stored
               // struct.
               ilGenerator.Emit(OpCodes.Ldloca_S, local);
               ilGenerator.Emit(OpCodes.Ldfld, field);
               EmitProcessString(ilGenerator, "\"" + field.Name + "\":");
               EmitProcessTypeValue(ilGenerator, field.FieldType);
               if (i < fields.Length - 1)
               {
                  EmitProcessChar(ilGenerator, ',');
               }
            }
            // Public properties with a public parameterless getter are used only when the struct
            // has no public instance fields, and a warning is logged whenever this happens.
            if (fields.Length == 0)
            {
               Log.Warning(string.Format("MessageLogSerializer: Type '{0}' has no public fields", type));
               PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
               for (int j = 0; j < properties.Length; j++)
               {
                  PropertyInfo propertyInfo = properties[j];
                  MethodInfo getMethod = propertyInfo.GetGetMethod();
                  if (!(getMethod == null) && getMethod.IsPublic && getMethod.GetParameters().Length == 0)
                  {
                     ilGenerator.Emit(OpCodes.Ldloca_S, local);
                     ilGenerator.Emit(OpCodes.Callvirt, getMethod);
                     EmitProcessString(ilGenerator, "\"" + propertyInfo.Name + "\":");
                     EmitProcessTypeValue(ilGenerator, propertyInfo.PropertyType);
                     if (j < properties.Length - 1)
                     {
                        EmitProcessChar(ilGenerator, ',');
                     }
                  }
               }
            }
            EmitProcessChar(ilGenerator, '}');
         }
         else
         {
            EmitConvertToStringAndLog(ilGenerator, type);
         }
      }

      /// <summary>
      /// Expects a value of the given static type on the stack and consumes it. For class types, a
      /// null value writes "null" and jumps to the end label, which is marked where the emitted
      /// code finishes.
      /// </summary>
      private static void EmitConvertToStringAndLog(ILGenerator ilGenerator, Type type)
      {
         Label label = ilGenerator.DefineLabel();
         if (type.IsClass)
         {
            LocalBuilder localBuilder = ilGenerator.DeclareLocal(type);
            Label label2 = ilGenerator.DefineLabel();
            ilGenerator.Emit(OpCodes.Stloc_S, localBuilder);
            ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder);
            ilGenerator.Emit(OpCodes.Ldnull);
            ilGenerator.Emit(OpCodes.Cgt_Un);
            ilGenerator.Emit(OpCodes.Brtrue_S, label2);
            EmitProcessString(ilGenerator, "null");
            ilGenerator.Emit(OpCodes.Br, label);
            ilGenerator.MarkLabel(label2);
            ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder);
         }
         if (EmitIenumerableOnTop(ilGenerator, type))
         {
            ilGenerator.MarkLabel(label);
            return;
         }
         // Other class values are passed with their declared member type to SerializeAsType. A
         // derived instance stored in a base-typed member is therefore logged with the base type's
         // serializer.
         if (type.IsClass && type != typeof(string) && type != typeof(object))
         {
            LocalBuilder localBuilder2 = ilGenerator.DeclareLocal(type);
            ilGenerator.Emit(OpCodes.Stloc_S, localBuilder2);
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder2);
            ilGenerator.Emit(OpCodes.Ldtoken, type);
            ilGenerator.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle", new Type[1]
            {
               typeof(RuntimeTypeHandle)
            }));
            ilGenerator.Emit(OpCodes.Call, typeof(MessageLogSerializer).GetMethod("SerializeAsType", BindingFlags.Static | BindingFlags.NonPublic));
            ilGenerator.MarkLabel(label);
            return;
         }
         LocalBuilder localBuilder3 = ilGenerator.DeclareLocal(typeof(object));
         // Non-enum value types use the Convert.ToString overload found for their type. The check
         // that the found overload takes a value-type parameter means anything else, such as Guid
         // or Nullable, is boxed instead and formatted later by AppendLimitedString through
         // ToString.
         MethodInfo methodInfo = (!type.IsValueType || type.IsEnum) ? null : typeof(System.Convert).GetMethod("ToString", new Type[1]
         {
            type
         });
         bool? flag;
         if (methodInfo == null)
         {
            flag = null;
         }
         else
         {
            ParameterInfo[] parameters = methodInfo.GetParameters();
            if (parameters == null)
            {
               flag = null;
            }
            else
            {
               flag = parameters.FirstOrDefault()?.ParameterType.IsValueType;
            }
         }
         if (flag == true)
         {
            ilGenerator.Emit(OpCodes.Call, methodInfo);
            if (type == typeof(bool))
            {
               // Convert.ToString gives "True" or "False", and lowering it writes JSON-style true
               // or false.
               ilGenerator.Emit(OpCodes.Callvirt, typeof(string).GetMethod("ToLower", BindingFlags.Public | BindingFlags.Instance, null, Array.Empty<Type>(), null));
            }
         }
         else if (type.IsValueType)
         {
            ilGenerator.Emit(OpCodes.Box, type);
         }
         ilGenerator.Emit(OpCodes.Stloc_S, localBuilder3);
         // Decides quoting. Strings, enums, DateTime, DateTimeOffset, TimeSpan, Guid and Nullable
         // of non-primitive types are quoted, while numbers, bools and Nullable<int> are not. A
         // null Nullable boxes to null and prints as "null".
         bool flag2 = type.IsEnum || type == typeof(string) || IsSerializableObject(type) || (IsNullableType(type) && !type.GetGenericArguments()[0].IsPrimitive);
         ilGenerator.Emit(OpCodes.Ldarg_0);
         ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder3);
         ilGenerator.Emit(OpCodes.Ldc_I4, flag2 ? 1 : 0);
         ilGenerator.Emit(OpCodes.Call, typeof(MessageLogSerializer).GetMethod("AppendLimitedString", BindingFlags.Static | BindingFlags.NonPublic));
         ilGenerator.MarkLabel(label);
      }

      private static void EmitProcessChar(ILGenerator ilGenerator, char c)
      {
         ilGenerator.Emit(OpCodes.Ldarg_0);
         ilGenerator.Emit(OpCodes.Ldc_I4_S, c);
         ilGenerator.Emit(OpCodes.Callvirt, typeof(StringBuilder).GetMethod("Append", BindingFlags.Public | BindingFlags.Instance, null, new Type[1]
         {
            typeof(char)
         }, null));
         // Append returns the builder, so its result is dropped to keep the evaluation stack
         // balanced.
         ilGenerator.Emit(OpCodes.Pop);
      }

      private static void EmitProcessString(ILGenerator ilGenerator, string s)
      {
         ilGenerator.Emit(OpCodes.Ldarg_0);
         ilGenerator.Emit(OpCodes.Ldstr, s);
         ilGenerator.Emit(OpCodes.Callvirt, typeof(StringBuilder).GetMethod("Append", BindingFlags.Public | BindingFlags.Instance, null, new Type[1]
         {
            typeof(string)
         }, null));
         ilGenerator.Emit(OpCodes.Pop);
      }

      /// <summary>
      /// Takes the reference on the stack only when it returns true, writing, for example,
      /// "Int32[3]" for a List&lt;int&gt; of three items or "Byte[16]" for a 16-byte array. When it
      /// returns false, no IL is emitted and the value stays on the stack for the caller. Only the
      /// non-generic ICollection is matched, so a type that implements only ICollection&lt;T&gt; or
      /// IEnumerable is not summarised. For generic types, the name shown is the first type
      /// argument, so Dictionary&lt;string,int&gt; shows "String".
      /// </summary>
      private static bool EmitIenumerableOnTop(ILGenerator ilGenerator, Type type)
      {
         if (!type.IsArray && !type.GetInterfaces().Contains(typeof(ICollection)) && !(type == typeof(System.IO.Stream)) && !type.IsSubclassOf(typeof(System.IO.Stream)))
         {
            return false;
         }
         string name;
         if (!type.IsGenericType)
         {
            name = (type.IsArray ? type.GetElementType()?.Name : type.Name);
         }
         else
         {
            Type[] genericTypeArguments = type.GenericTypeArguments;
            bool flag;
            if (genericTypeArguments == null)
            {
               flag = false;
            }
            else
            {
               flag = genericTypeArguments.Length != 0;
            }
            name = (flag ? type.GenericTypeArguments[0].Name : type.GetElementType()?.Name);
         }
         string text = name;
         LocalBuilder localBuilder = ilGenerator.DeclareLocal(typeof(int));
         EmitProcessChar(ilGenerator, '"');
         EmitProcessString(ilGenerator, text ?? string.Empty);
         EmitProcessChar(ilGenerator, '[');
         // A stream that cannot be read or cannot seek is given the count 0, so Length is never asked of it.
         // Length is cut down to an int.
         if (type == typeof(System.IO.Stream) || type.IsSubclassOf(typeof(System.IO.Stream)))
         {
            LocalBuilder localBuilder2 = ilGenerator.DeclareLocal(typeof(object));
            Label label = ilGenerator.DefineLabel();
            Label label2 = ilGenerator.DefineLabel();
            Label label3 = ilGenerator.DefineLabel();
            ilGenerator.Emit(OpCodes.Stloc_S, localBuilder2);
            ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder2);
            ilGenerator.Emit(OpCodes.Callvirt, typeof(System.IO.Stream).GetProperty("CanRead").GetGetMethod());
            ilGenerator.Emit(OpCodes.Brfalse_S, label3);
            ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder2);
            ilGenerator.Emit(OpCodes.Callvirt, typeof(System.IO.Stream).GetProperty("CanSeek").GetGetMethod());
            ilGenerator.Emit(OpCodes.Brtrue_S, label);
            ilGenerator.MarkLabel(label3);
            ilGenerator.Emit(OpCodes.Ldc_I4_S, 0);
            ilGenerator.Emit(OpCodes.Br, label2);
            ilGenerator.MarkLabel(label);
            ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder2);
            ilGenerator.Emit(OpCodes.Callvirt, typeof(System.IO.Stream).GetProperty("Length").GetGetMethod());
            ilGenerator.Emit(OpCodes.Conv_I4);
            ilGenerator.MarkLabel(label2);
         }
         else if (type.GetInterfaces().Contains(typeof(ICollection)))
         {
            ilGenerator.Emit(OpCodes.Callvirt, typeof(ICollection).GetProperty("Count").GetGetMethod());
         }
         else
         {
            if (!type.IsArray)
            {
               throw new NotSupportedException();
            }
            ilGenerator.Emit(OpCodes.Callvirt, typeof(Array).GetProperty("Length").GetGetMethod());
         }
         // The count is stored and then appended as a plain number between the brackets.
         ilGenerator.Emit(OpCodes.Stloc_S, localBuilder);
         ilGenerator.Emit(OpCodes.Ldarg_0);
         ilGenerator.Emit(OpCodes.Ldloc_S, localBuilder);
         ilGenerator.Emit(OpCodes.Callvirt, typeof(StringBuilder).GetMethod("Append", BindingFlags.Public | BindingFlags.Instance, null, new Type[1]
         {
            typeof(int)
         }, null));
         ilGenerator.Emit(OpCodes.Pop);
         EmitProcessChar(ilGenerator, ']');
         EmitProcessChar(ilGenerator, '"');
         return true;
      }
   }
}
