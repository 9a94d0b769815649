/*
 * Finds every class backed by embedded string resources in the app and translation assemblies and
 * reads each of their string properties. The first empty or missing text fails the test.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace EvriNia.Tests
{
    public class ResourcesTests
    {
        // Each strings class reads the resources embedded under its own name: a key without its text reads as null.
        [Fact]
        public void EveryStringOfTheAppsResourcesClassesHasItsText()
        {
            var app = typeof(CommandLineParser).Assembly;
            var translations = Assembly.Load("Sydenor.Translations");
            // A resource name such as A.Properties.Resources.resources becomes the type name
            // A.Properties.Resources; names without a matching type give null and are dropped.
            var classes = new[] { app, translations }
                .SelectMany(a => a.GetManifestResourceNames().Where(n => n.EndsWith(".resources"))
                    .Select(n => a.GetType(n.Substring(0, n.Length - ".resources".Length))))
                .Where(t => t != null)
                .ToList();

            // The expected number of strings classes across both assemblies.
            Assert.Equal(18 + 4, classes.Count);
            foreach (Type type in classes)
            {
                // Generated resource properties may be internal, so non-public statics are read
                // too.
                var strings = type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToList();
                Assert.NotEmpty(strings);
                foreach (PropertyInfo property in strings)
                {
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), type.FullName + "." + property.Name);
                }
            }
        }
    }
}
