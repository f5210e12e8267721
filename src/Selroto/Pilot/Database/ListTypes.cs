/*
 * Makes concrete classes at runtime for list interfaces named I<Element>List. Each class is
 * emitted into one dynamic module and derives from List<Element>, so List supplies its members.
 * Each generated type is cached per interface, and a new instance is returned on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Selroto.Pilot.Database
{
	public static class ListTypes
	{
		private static readonly Dictionary<Type, Type> ListImplementations = new Dictionary<Type, Type>();
		private static readonly Lazy<ModuleBuilder> ModuleBuilder = new Lazy<ModuleBuilder>(CreateModuleBuilder);

		public static T Create<T>()
		{
			Type implementation;
			var interfaceType = typeof(T);
			// The Lazy holder serves as the lock object, so the cache lookup and the type
			// definition happen under one lock. This keeps two threads from defining the same type
			// name twice.
			lock (ModuleBuilder)
			{
				if (!ListImplementations.TryGetValue(interfaceType, out implementation))
				{
					// Strip the I of it.
					var typeName = interfaceType.Name.Substring(1);
					
					// Drops the trailing "List" from the name. For example, IStringList becomes
					// StringList and then String.
					var elementTypeName = typeName.Substring(0, typeName.Length - 4);
					
					// Find it among the siblings.
					// ReSharper disable PossibleNullReferenceException
					var elementType =
						GetSiblingType(typeof (Selroto.Pilot.Database.Entities.DataElement), elementTypeName) ??
						GetSiblingType(typeof (string), elementTypeName);
					// ReSharper restore PossibleNullReferenceException

					var typeBuilder = ModuleBuilder.Value.DefineType(typeName, TypeAttributes.Sealed | TypeAttributes.Public);
					// The element type is looked up first in the entity namespace and then in
					// System, so String resolves to System.String. If neither lookup finds it, the
					// element type is null and MakeGenericType throws.
					var parentType = typeof (List<>).MakeGenericType(elementType);
					typeBuilder.SetParent(parentType);
					typeBuilder.AddInterfaceImplementation(interfaceType);
					implementation = typeBuilder.CreateType();
					ListImplementations[interfaceType] = implementation;
				}
			}

			// Runs outside the lock, because only creating the type needs serializing.
			return (T)Activator.CreateInstance(implementation);
		}

		private static ModuleBuilder CreateModuleBuilder()
		{
			var name = new AssemblyName("ListImpl");
			// RunAndSave lets the dynamic assembly both run in this process and be saved as
			// ListImpl.dll.
			var aBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.RunAndSave);
			return aBuilder.DefineDynamicModule("ListImpl", "ListImpl.dll");
		}

		private static Type GetSiblingType(Type siblingType, string typeName)
		{
			return siblingType.Assembly.GetType(siblingType.Namespace + "." + typeName);
		}
	}
}
