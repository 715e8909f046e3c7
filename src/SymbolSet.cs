/*
 * Keeps the stored sample characters for each of the twelve symbols in one binary file per symbol,
 * "{index:00}.rcs", which holds a List<Symbol>. A static cache keeps at most one set per index.
 * GetSymbol loads the set from its file and GetSymbol2 starts it empty, and whichever runs first
 * for an index decides what is cached. Every change is written back at once, and a cursor that is
 * -1 when the set is empty tracks the current instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EyeBro
{
    public class SymbolSet
    {
        public const int SymbolCount = 12;
        /// <summary>
        /// Static and overwritten by every constructor, so Path, and with it every Save, uses the
        /// directory passed to the most recent construction.
        /// </summary>
        private static string _symbolDirectory;
        private static readonly SymbolSet[] symbols = new SymbolSet[SymbolCount];
        private int instanceIndex;
        private readonly int _symbolIndex;
        private readonly List<Symbol> instances;
        public int InstanceIndex => instanceIndex;
        public int SymbolIndex => _symbolIndex;
        public int InstancesCount => instances.Count;

        public Symbol CurrentInstance => instances[instanceIndex];
        public IEnumerable<Symbol> Instances
        {
            get
            {
                for(int i=0; i< instances.Count; i++)
                    yield return instances[i];
            }
        }

        /// <summary>
        /// Empty set used when no file exists yet; its saves go to its own symbol index's file.
        /// </summary>
        private SymbolSet(string symbolDirectory, int symbolIndex)
        {
            _symbolIndex = symbolIndex;
            instances = new List<Symbol>();
            instanceIndex = -1;
            _symbolDirectory = symbolDirectory;
        }

        private SymbolSet(int symbolIndex, string symbolDirectory)
        {
            _symbolIndex = symbolIndex;
            _symbolDirectory = symbolDirectory;
            // Throws when the file does not exist; GetSymbol2 is the route for a symbol that has
            // no file yet.
            using (Stream input = File.Open(Path(symbolIndex), FileMode.Open))
            {
                IFormatter formatter = new BinaryFormatter();
                instances = formatter.Deserialize(input) as List<Symbol>;
                instanceIndex = instances.Count==0 ? -1 : 0;
            }
        }

        private static string Path(int symbolIndex)
        {
            return $"{_symbolDirectory}\\{symbolIndex:00}.rcs";
        }

        public static SymbolSet GetSymbol(int index, string symbolDirectory)
        {
            // Once cached, a set is returned unchanged for that index, whatever directory a later
            // call passes.
            if(symbols[index]==null)
                symbols[index] = new SymbolSet(index, symbolDirectory);
            return symbols[index];
        }

        public static SymbolSet GetSymbol2(int index, string symbolDirectory)
        {
            if (symbols[index] == null)
                symbols[index] = new SymbolSet(symbolDirectory, index);
            return symbols[index];
        }



        public void MoveNext()
        {
            if(instances.Count!=0)
                instanceIndex = (instanceIndex + 1) % instances.Count;
        }

        public void MovePrevious()
        {
            if(instances.Count!=0)
                instanceIndex = (instanceIndex - 1 + instances.Count) % instances.Count;
        }

        public void SetIndex(int index)
        {
            // Stored without a range check; CurrentInstance throws if the index falls outside the
            // list.
            instanceIndex = index;
        }

        public void AddInstance(Symbol instance)
        {
            if(instance==null) throw new ArgumentNullException(nameof(instance));
            instances.Add(instance);
            instanceIndex = instances.Count - 1;
            Save();
        }

        public void RemoveCurrentInstance()
        {
            if(instanceIndex >=0)
            {
                instances.RemoveAt(instanceIndex);
                // Removing the last item steps the cursor back: removing index 2 of 3 leaves index
                // 1, and removing the only item leaves -1.
                if(instanceIndex == instances.Count)
                    instanceIndex--;
                Save();
            }
        }

        public void RemoveAll()
        {
            instances.Clear();
            instanceIndex = -1;
            Save();
        }

        private void Save()
        {
            // FileMode.Create truncates the file, so it always holds exactly the current list.
            using(Stream output = File.Open(Path(_symbolIndex), FileMode.Create))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(output, instances);
            }
        }
    }
}
