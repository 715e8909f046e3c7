/*
 * Recognizes a character by a knockout between pairwise classifiers. Train builds one small
 * network for each unordered pair of the twelve symbols, 66 in all, and saves each one as
 * "{i:00}{j:00}.ndn". Recognize loads them in sequence and lets the current leader face the next
 * symbol. The two methods share only the symbols table and the file naming, so the networks
 * directory must hold every pair file that Train writes.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using NeuronDotNet.Core;
using NeuronDotNet.Core.Backpropagation;

namespace EyeBro
{
    public class SymbolNetwork
    {
        private static readonly string[] symbols =
        {
            "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", ",", "$"
        };

        public static void Train(int cycles, string symbolDirectory, string networkDirectory)
        {
            var count = symbols.Length;
            for (int i = 0; i < count; i++)
            {
                for (int j = i+1; j < count; j++)
                {
                    // Each network maps the 144 values of a 12 by 12 cell through 4 sigmoid hidden
                    // units to 2 outputs; target (1, 0) stands for symbol i and (0, 1) for symbol
                    // j.
                    var input = new LinearLayer(12*12);
                    var hidden = new SigmoidLayer(4);
                    var output = new SigmoidLayer(2);
                    new BackpropagationConnector(input, hidden);
                    new BackpropagationConnector(hidden, output);
                    var network = new BackpropagationNetwork(input, output);
                    var trainingSet = new TrainingSet(12*12, 2);
                    var instanceCollectionA = SymbolSet.GetSymbol(i, symbolDirectory);
                    var instanceCollectionB = SymbolSet.GetSymbol(j, symbolDirectory);
                    foreach (var instanceA in instanceCollectionA.Instances)
                    {
                        var vector = instanceA.GetEquivalentVector(12, 12);
                        trainingSet.Add(new TrainingSample(MatrixHelpers.GetThresholdNormalizedVector(vector, 0.2,0.5), new[] { 1.0, 0.0 }));
                    }
                    foreach (var instanceB in instanceCollectionB.Instances)
                    {
                        var vector = instanceB.GetEquivalentVector(12, 12);
                        trainingSet.Add(new TrainingSample(MatrixHelpers.GetThresholdNormalizedVector(vector, 0.2, 0.5), new[] { 0.0, 1.0 }));
                    }

                    // Each round restarts from fresh weights with 35 epochs, doubling while epochs
                    // stays within cycles (35, 70, 140, 280 for cycles of 300), until every
                    // original sample wins by at least 0.4. A sample that falls short is appended
                    // again, which weights it more in later rounds; sampleCount is fixed first, so
                    // only the original samples are checked. If cycles is below 35, no round runs.
                    var done = false;
                    var epochs = 35;
                    var sampleCount = trainingSet.TrainingSampleCount;
                    while (!done && epochs <= cycles)
                    {
                        network.Initialize();
                        network.Learn(trainingSet, epochs);
                        done = true;
                        for (int l = 0; l < sampleCount; l++)
                        {
                            var res = network.Run(trainingSet[l].InputVector);
                            if ((trainingSet[l].OutputVector[0] > trainingSet[l].OutputVector[1] && res[0] - res[1] < 0.4) ||
                                (trainingSet[l].OutputVector[0] < trainingSet[l].OutputVector[1] && res[1] - res[0] < 0.4))
                            {
                                done = false;
                                trainingSet.Add(trainingSet[l]);
                            }
                        }
                        epochs *= 2;
                    }
                    // Symbols 3 and 10, for example, give "0310.ndn"; an existing file is
                    // replaced.
                    using (Stream outputStream = File.Open($@"{networkDirectory}\{i:00}{j:00}.ndn", FileMode.Create))
                    {
                        var serializer = new BinaryFormatter();
                        serializer.Serialize(outputStream, network);
                    }
                }
            }
        }

        public static Tuple<string, double> Recognize(double[] input, string networkDirectory)
        {
            // The leader starts at symbol 0 and meets symbols 1 to 11 in order. Because winner
            // always stays below match, each pair file follows Train's i < j naming: if '1' beats
            // '0', the next bout loads 0102.
            var winner = 0;
            var match = 1;
            var confidence = 0.0;
            while (match < symbols.Length)
            {
                try
                {
                    using (Stream inputStream = File.Open($@"{networkDirectory}\{winner:00}{match:00}.ndn", FileMode.Open))
                    {
                        var deserializer = new BinaryFormatter();
                        var network = (INetwork) deserializer.Deserialize(inputStream);
                        var results = network.Run(input);
                        if (results[1] > results[0])
                        {
                            winner = match;
                            // Confidence is the output margin of the last challenger that took the
                            // lead; if symbol 0 is never beaten, it stays 0.
                            confidence = results[1] - results[0];
                        }
                        match++;
                    }
                }
                catch (Exception)
                {
                    // Any failure to open, deserialize or run a network ends recognition with "?"
                    // and confidence -1 after a message box.
                    MessageBox.Show("Failed to load saved neural networks", "Critical Error");
                    return new Tuple<string, double>("?", -1);
                }
            }
            return new Tuple<string, double>(symbols[winner], confidence);
        }
    }
}
