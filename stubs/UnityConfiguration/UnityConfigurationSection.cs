// Stand-in for Unity's XML configuration (the Unity.Configuration package is not served here).
// It reads only the part of Unity's schema that the project's App.configs use (<alias>, and
// <container> with <register>, <lifetime type="singleton"/>, <constructor>/<param> and <property>,
// each with value="..." or <dependency name="..."/>) and hands registration and resolution to
// Unity 5.11.10. UnityServiceLocator below stands in for the Unity.ServiceLocation package.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using CommonServiceLocator;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        /// <summary>The section's element as written in the config file.</summary>
        public XElement Xml { get; private set; }

        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            Xml = (XElement)XNode.ReadFrom(reader);
        }
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, UnityConfigurationSection section)
        {
            var root = section.Xml;
            var aliases = root.Elements("alias").ToDictionary(a => (string)a.Attribute("alias"), a => (string)a.Attribute("type"));
            Func<string, Type> resolveType = name =>
                Type.GetType(aliases.TryGetValue(name, out var typeName) ? typeName : name, throwOnError: true);

            var containers = root.Elements("container").ToList();
            var target = containers.FirstOrDefault(c => c.Attribute("name") == null) ?? containers.FirstOrDefault();
            if (target == null)
                return container;

            foreach (var register in target.Elements("register"))
            {
                var from = resolveType((string)register.Attribute("type"));
                var mapTo = (string)register.Attribute("mapTo");
                var to = mapTo == null ? from : resolveType(mapTo);
                var name = (string)register.Attribute("name");

                ITypeLifetimeManager lifetime = null;
                if ((string)register.Element("lifetime")?.Attribute("type") == "singleton")
                    lifetime = new ContainerControlledLifetimeManager();

                var members = new List<InjectionMember>();

                var ctorElement = register.Element("constructor");
                if (ctorElement != null)
                {
                    var paramElements = ctorElement.Elements("param").ToList();
                    var names = paramElements.Select(p => (string)p.Attribute("name")).ToList();
                    var ctor = to.GetConstructors().FirstOrDefault(c => c.GetParameters().Select(p => p.Name).SequenceEqual(names));
                    if (ctor == null)
                        throw new ConfigurationErrorsException("No constructor of " + to + " has the parameters (" + string.Join(", ", names) + ")");
                    var parameters = ctor.GetParameters();
                    var values = new object[parameters.Length];
                    for (var i = 0; i < parameters.Length; i++)
                        values[i] = Injected(paramElements[i], parameters[i].ParameterType);
                    members.Add(new ChosenConstructor(ctor, values));
                }

                foreach (var property in register.Elements("property"))
                {
                    var propertyName = (string)property.Attribute("name");
                    var propertyType = to.GetProperty(propertyName).PropertyType;
                    members.Add(new InjectionProperty(propertyName, Injected(property, propertyType)));
                }

                container.RegisterType(from, to, name, lifetime, members.ToArray());
            }
            return container;
        }

        // Unity 5.11 picks the constructor again from the values alone (the first one they are
        // assignable to), even when given a ConstructorInfo; this keeps the one chosen by names.
        private class ChosenConstructor : InjectionConstructor
        {
            private readonly ConstructorInfo _ctor;

            public ChosenConstructor(ConstructorInfo ctor, object[] values) : base(ctor, values)
            {
                _ctor = ctor;
            }

            protected override ConstructorInfo SelectMember(Type type, InjectionMember _) => _ctor;
        }

        // value="..." converted to the type; <dependency name="..."/> resolved from the container;
        // neither means null.
        private static object Injected(XElement element, Type type)
        {
            var dependency = element.Element("dependency");
            if (dependency != null)
                return new ResolvedParameter(type, (string)dependency.Attribute("name"));
            var value = (string)element.Attribute("value");
            if (value == null)
                return new InjectionParameter(type, null);
            return new InjectionParameter(type, type == typeof(string) ? value : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value));
        }
    }
}

namespace Unity
{
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }
}
