/*
 * Runs WMI queries and keeps each searcher, result collection and found object, so that one
 * Dispose call releases them all; the returned objects stay usable only until then.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace alroVel.ComponentModel
{
    /// <summary>
    /// Runs WMI queries and disposes the searchers and all found objects together.
    /// </summary>
    public class ManagementObjectDisposer : IDisposable
    {
        private readonly List<IDisposable> disposables = new List<IDisposable>();

        public IEnumerable<ManagementBaseObject> Search(string wql)
        {
            var searcher = new ManagementObjectSearcher(wql);
            disposables.Add(searcher);
            var found = searcher.Get();
            disposables.Add(found);
            var result = new List<ManagementBaseObject>();
            foreach (ManagementBaseObject mo in found)
            {
                disposables.Add(mo);
                result.Add(mo);
            }
            return result;
        }

        public void Dispose()
        {
            // Disposes in the order added, each searcher before its results; the cleared list lets
            // the same instance run and dispose further searches.
            foreach (var d in disposables)
            {
                d.Dispose();
            }
            disposables.Clear();
        }
    }
}
