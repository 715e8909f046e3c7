/*
 * Trains pair networks on twelve synthetic symbols and checks that each saved network ranks its
 * own two symbols' samples correctly. The sets sit in the shared SymbolStore folder, so each is
 * emptied before its three samples are added.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NeuronDotNet.Core;
using Xunit;

namespace EyeBro.Tests
{
    [Collection(SymbolStore.Name)]
    public class SymbolNetworkTests
    {
        [Fact]
        public void TrainWritesAPairNetworkThatSeparatesItsOwnSamples()
        {
            // Symbol k lights column k; its samples also light one of three rows.
            for (var k = 0; k < 12; k++)
            {
                var set = SymbolSet.GetSymbol2(k, SymbolStore.SymbolDirectory);
                set.RemoveAll();
                for (var row = 0; row < 3; row++)
                {
                    var column = k;
                    // Rows 0, 4 and 8: a symbol's samples share column k and differ only in the
                    // lit row.
                    var line = row * 4;
                    set.AddInstance(new Symbol(SymbolStore.Cell((x, y) => x == column || y == line)));
                }
            }
            var networkDirectory = Path.Combine(SymbolStore.Folder, "Networks");

            SymbolNetwork.Train(35 * 16, SymbolStore.SymbolDirectory, networkDirectory);

            for (var i = 0; i < 12; i++)
            {
                for (var j = i + 1; j < 12; j++)
                {
                    INetwork network;
                    // Names are both indices in two digits, lower first: the pair 3 and 10 opens
                    // 0310.ndn.
                    using (var stream = File.OpenRead($@"{networkDirectory}\{i:00}{j:00}.ndn"))
                        network = (INetwork)new BinaryFormatter().Deserialize(stream);
                    foreach (var (symbol, first) in new[] { (i, true), (j, false) })
                    {
                        foreach (var instance in SymbolSet.GetSymbol(symbol, SymbolStore.SymbolDirectory).Instances)
                        {
                            var result = network.Run(MatrixHelpers.GetThresholdNormalizedVector(instance.GetEquivalentVector(12, 12), 0.2, 0.5));
                            // Output 0 must win on the lower index's samples, output 1 on the
                            // higher's.
                            Assert.Equal(first, result[0] > result[1]);
                        }
                    }
                }
            }
            // A folder under a missing parent must make Train fail with an IOException.
            Assert.ThrowsAny<IOException>(() => SymbolNetwork.Train(35, SymbolStore.SymbolDirectory, Path.Combine(SymbolStore.Folder, "Missing", "Networks")));
        }
    }
}
