/*
 * Exposes one shared Autofac container through a static property, null until assigned.
 */
using Autofac;

namespace BrireRel
{
    public static class AppContainer
    {
        public static IContainer Container { get; set; }
    }
}
