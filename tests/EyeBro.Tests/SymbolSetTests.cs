/*
 * Checks that a fresh set for index 7 saves its instances as a BinaryFormatter List<Symbol> in its
 * own file and writes no other file, and how the cursor moves and removes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace EyeBro.Tests
{
    [Collection(SymbolStore.Name)]
    public class SymbolSetTests
    {
        [Fact]
        public void ANewSetIsSavedUnderItsOwnIndex()
        {
            var file = SymbolStore.SymbolDirectory + "\\07.rcs";
            // Snapshots every other file's bytes, for the checks that only 07.rcs changed.
            var others = Directory.GetFiles(SymbolStore.Folder).Where(f => f != file).ToDictionary(f => f, File.ReadAllBytes);
            // Empties the cache slot, so GetSymbol2 makes a new empty set whatever ran before.
            ((SymbolSet[])typeof(SymbolSet).GetField("symbols", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[7] = null;
            var set = SymbolSet.GetSymbol2(7, SymbolStore.SymbolDirectory);
            // Removing from the empty new set is expected not to throw.
            set.RemoveCurrentInstance();
            var a = new Symbol(SymbolStore.Cell((x, y) => x == 1));
            var b = new Symbol(SymbolStore.Cell((x, y) => x == 2));
            var c = new Symbol(SymbolStore.Cell((x, y) => x == 3));

            set.AddInstance(a);
            set.AddInstance(b);
            set.AddInstance(c);
            set.MoveNext();
            Assert.Same(a, set.CurrentInstance);
            // From the first instance, MovePrevious wraps to the last.
            set.MovePrevious();
            Assert.Same(c, set.CurrentInstance);
            // Index 1 is b, so a and c remain.
            set.SetIndex(1);
            set.RemoveCurrentInstance();

            Assert.Equal(7, set.SymbolIndex);
            Assert.Equal(new[] { a, c }, set.Instances);
            List<Symbol> saved;
            using (var stream = File.OpenRead(file))
                saved = (List<Symbol>)new BinaryFormatter().Deserialize(stream);
            // Deserialized symbols are new objects, so they are compared by their 12x12 vectors.
            Assert.Equal(new[] { a, c }.Select(s => s.GetEquivalentVector(12, 12)), saved.Select(s => s.GetEquivalentVector(12, 12)));
            foreach (var other in others)
                Assert.Equal(other.Value, File.ReadAllBytes(other.Key));
            // The one new file is 07.rcs.
            Assert.Equal(others.Count + 1, Directory.GetFiles(SymbolStore.Folder).Length);

            // RemoveAll rewrites the file as an empty list.
            set.RemoveAll();
            using (var stream = File.OpenRead(file))
                Assert.Empty((List<Symbol>)new BinaryFormatter().Deserialize(stream));
        }
    }
}
