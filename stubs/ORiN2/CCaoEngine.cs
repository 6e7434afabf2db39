// Stand-in for ORiN2.ManagedCAO's CCaoEngine and CCaoWorkspace (the CAO engine, which cannot be had
// here): an engine that only keeps its workspaces in a list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ORiN2.ManagedCAO
{
    public class CCaoEngine : IDisposable
    {
        private int _counter;

        public CCaoEngine()
        {
            Workspaces = new CCaoWorkspaces();
        }

        public CCaoWorkspaces Workspaces { get; private set; }

        /// <summary>
        /// Adds a workspace; a null or empty name gets a generated one.
        /// </summary>
        public CCaoWorkspace AddWorkspace(string name, string option)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "Workspace" + (++_counter);
            }
            var workspace = new CCaoWorkspace(name);
            Workspaces.List.Add(workspace);
            return workspace;
        }

        public void Dispose()
        {
            Workspaces.List.Clear();
        }
    }

    public class CCaoWorkspaces
    {
        internal List<CCaoWorkspace> List = new List<CCaoWorkspace>();

        /// <summary>
        /// Removes the workspace with the name; false when there is none.
        /// </summary>
        public bool Remove(string name)
        {
            var workspace = List.FirstOrDefault(x => x.Name == name);
            return workspace != null && List.Remove(workspace);
        }
    }

    public class CCaoWorkspace
    {
        internal CCaoWorkspace(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
