// Stands in for FreshMvvm's FreshIOC: the app's container; interface registrations are singletons, other types get constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FreshMvvm
{
    public class FreshIOC
    {
        public static FreshIOC Container { get; } = new FreshIOC();

        readonly Dictionary<Type, Type> _implementations = new Dictionary<Type, Type>();
        readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        public void Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            lock (_implementations)
            {
                _implementations[typeof(TInterface)] = typeof(TImplementation);
                _singletons.Remove(typeof(TInterface));
            }
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            lock (_implementations)
            {
                if (_implementations.TryGetValue(type, out var implementation))
                {
                    if (!_singletons.TryGetValue(type, out var instance))
                        _singletons[type] = instance = Create(implementation);
                    return instance;
                }
            }
            return Create(type);
        }

        /// <summary>Builds the type through its longest public constructor, resolving each parameter.</summary>
        object Create(Type type)
        {
            // Only the longest constructor is tried, so a parameter that can't be resolved makes
            // the call throw; the library's container falls back to a shorter constructor it can
            // build.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (type.IsAbstract || constructor == null)
                throw new InvalidOperationException($"FreshIOC: nothing registered for {type.FullName}");
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
