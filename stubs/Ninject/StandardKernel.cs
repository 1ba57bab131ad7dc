// Small replacement for the Ninject kernel (not served here): bindings of a service to a type,
// a constant or a singleton, implicit bindings of concrete classes, and constructor injection
// handed on to Microsoft.Extensions.DependencyInjection's ActivatorUtilities.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Ninject
{
    public interface IKernel : IServiceProvider
    {
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<T> Rebind<T>();
    }

    public interface IBindingToSyntax<T>
    {
        IBindingToSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingToSyntax<T> ToConstant(T value);
        /// <summary>
        /// Ninject hands the method an IContext; this stub hands it the kernel itself.
        /// </summary>
        IBindingToSyntax<T> ToMethod(Func<IKernel, T> method);
        IBindingToSyntax<T> InSingletonScope();
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            var instance = kernel.GetService(typeof(T));
            if (instance == null)
            {
                throw new ActivationException("No binding is available for " + typeof(T).FullName);
            }
            return (T)instance;
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly object _locker = new object();

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding<T>();
            lock (_locker)
            {
                // A second Bind for the same service throws here, as the dictionary holds one
                // binding per type; Ninject keeps both bindings and fails only when the service is
                // requested.
                _bindings.Add(typeof(T), binding);
            }
            return binding;
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            lock (_locker)
            {
                _bindings.Remove(typeof(T));
            }
            return Bind<T>();
        }

        public object GetService(Type serviceType)
        {
            Binding binding;
            lock (_locker)
            {
                _bindings.TryGetValue(serviceType, out binding);
            }

            if (binding != null)
            {
                return binding.Resolve(this);
            }

            // Concrete classes need no binding of their own.
            bool implicitlyBound = serviceType.IsClass && !serviceType.IsAbstract && serviceType != typeof(string);
            return implicitlyBound ? ActivatorUtilities.CreateInstance(this, serviceType) : null;
        }

        private abstract class Binding
        {
            public abstract object Resolve(IServiceProvider provider);
        }

        private class Binding<T> : Binding, IBindingToSyntax<T>
        {
            private readonly object _locker = new object();
            private Type _implementation = typeof(T);
            private Func<IKernel, T> _method;
            private bool _singleton;
            private object _instance;

            public IBindingToSyntax<T> To<TImplementation>() where TImplementation : T
            {
                _implementation = typeof(TImplementation);
                return this;
            }

            public IBindingToSyntax<T> ToConstant(T value)
            {
                _instance = value;
                _singleton = true;
                return this;
            }

            public IBindingToSyntax<T> ToMethod(Func<IKernel, T> method)
            {
                _method = method;
                return this;
            }

            public IBindingToSyntax<T> InSingletonScope()
            {
                _singleton = true;
                return this;
            }

            public override object Resolve(IServiceProvider provider)
            {
                if (!_singleton)
                {
                    return Create(provider);
                }

                lock (_locker)
                {
                    return _instance ?? (_instance = Create(provider));
                }
            }

            private object Create(IServiceProvider provider)
            {
                return _method != null ? _method((IKernel)provider) : ActivatorUtilities.CreateInstance(provider, _implementation);
            }
        }
    }
}
