/*
 * Keeps a process-wide map from an interface type to the factory registered for it, and builds
 * instances through that factory. Register must run for a type before Create is asked for it, or
 * Create returns null instead of throwing.
 */
using lorderio.mpos.framework.services.communication.ped.model;
using System;
using System.Collections.Generic;

namespace lorderio.mpos.framework.services
{
    public static class ServiceManager
    {
        private static Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public static void Register<IClass>(IClassImplProvider<IClass> iClass)
        {
            // Dictionary.Add throws ArgumentException when the same interface type is registered a
            // second time.
            Services.Add(typeof(IClass), iClass);
        }

        public static object Create<IClass>()
        {
            object instance = null;
            if (!Services.TryGetValue(typeof(IClass), out instance))
            {
                return null;
            }

            // The cast cannot fail, because Register stores only IClassImplProvider<IClass> under
            // typeof(IClass).
            IClassImplProvider<IClass> iClass = (IClassImplProvider<IClass>)instance;

            return iClass.Create();
        }

        public static object Create<IClass>(params object[] list)
        {
            object instance = null;
            if (!Services.TryGetValue(typeof(IClass), out instance))
            {
                return null;
            }

            IClassImplProvider<IClass> iClass = (IClassImplProvider<IClass>)instance;

            return iClass.Create(list);
        }
    }
}
