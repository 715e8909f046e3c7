// Stand-in for NeuronDotNet.Core, the outside neural-network library that SymbolNetwork names and
// that no package registry serves. Own code, written from SymbolNetwork's calls and holding only the
// members that it calls: a feed-forward network of a linear input layer and sigmoid layers, trained
// by backpropagation of the squared error. Everything is [Serializable], since networks are saved
// with BinaryFormatter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NeuronDotNet.Core
{
    public interface INetwork
    {
        double[] Run(double[] input);
    }

    [Serializable]
    public class TrainingSample
    {
        public TrainingSample(double[] inputVector, double[] outputVector)
        {
            InputVector = inputVector;
            OutputVector = outputVector;
        }

        public double[] InputVector { get; }
        public double[] OutputVector { get; }
    }

    [Serializable]
    public class TrainingSet
    {
        private readonly List<TrainingSample> samples = new List<TrainingSample>();

        /// <summary>
        /// The vector lengths are those of the samples added; they are taken in the caller's form.
        /// </summary>
        public TrainingSet(int inputVectorLength, int outputVectorLength)
        {
        }

        public int TrainingSampleCount => samples.Count;

        public TrainingSample this[int index] => samples[index];

        public void Add(TrainingSample sample)
        {
            samples.Add(sample);
        }
    }
}

namespace NeuronDotNet.Core.Backpropagation
{
    /// <summary>
    /// A layer of neurons, each with a bias, and the connector that joins it to the next layer.
    /// </summary>
    [Serializable]
    public abstract class Layer
    {
        // Properties, so that their fields are private: BinaryFormatter then names them alike on
        // .NET and on .NET Framework.
        internal double[] Outputs { get; }
        internal double[] Biases { get; }
        internal BackpropagationConnector TargetConnector { get; set; }

        protected Layer(int neuronCount)
        {
            Outputs = new double[neuronCount];
            Biases = new double[neuronCount];
        }

        internal int NeuronCount => Outputs.Length;

        internal abstract double Activate(double input);

        /// <summary>
        /// The slope of Activate, given the neuron's output.
        /// </summary>
        internal abstract double Slope(double output);
    }

    [Serializable]
    public class LinearLayer : Layer
    {
        public LinearLayer(int neuronCount) : base(neuronCount)
        {
        }

        internal override double Activate(double input) => input;
        internal override double Slope(double output) => 1;
    }

    [Serializable]
    public class SigmoidLayer : Layer
    {
        public SigmoidLayer(int neuronCount) : base(neuronCount)
        {
        }

        internal override double Activate(double input) => 1 / (1 + Math.Exp(-input));
        internal override double Slope(double output) => output * (1 - output);
    }

    /// <summary>
    /// Joins every neuron of the source layer to every neuron of the target layer.
    /// </summary>
    [Serializable]
    public class BackpropagationConnector
    {
        internal readonly Layer Source;
        internal readonly Layer Target;
        internal readonly double[,] Weights;

        public BackpropagationConnector(Layer source, Layer target)
        {
            Source = source;
            Target = target;
            Weights = new double[source.NeuronCount, target.NeuronCount];
            source.TargetConnector = this;
        }
    }

    [Serializable]
    public class BackpropagationNetwork : INetwork
    {
        private const double LearningRate = 0.25;
        // Static, so it is not serialized: System.Random is not serializable on .NET.
        private static readonly Random random = new Random();
        private readonly Layer inputLayer;
        private readonly Layer outputLayer;

        public BackpropagationNetwork(Layer inputLayer, Layer outputLayer)
        {
            this.inputLayer = inputLayer;
            this.outputLayer = outputLayer;
        }

        /// <summary>
        /// The connectors from the input layer to the output layer, in that order.
        /// </summary>
        private IEnumerable<BackpropagationConnector> Connectors
        {
            get
            {
                for (var layer = inputLayer; layer != outputLayer; layer = layer.TargetConnector.Target)
                    yield return layer.TargetConnector;
            }
        }

        public void Initialize()
        {
            foreach (var connector in Connectors)
            {
                for (var j = 0; j < connector.Target.NeuronCount; j++)
                {
                    connector.Target.Biases[j] = random.NextDouble() - 0.5;
                    for (var i = 0; i < connector.Source.NeuronCount; i++)
                        connector.Weights[i, j] = random.NextDouble() - 0.5;
                }
            }
        }

        public double[] Run(double[] input)
        {
            Array.Copy(input, inputLayer.Outputs, inputLayer.NeuronCount);
            foreach (var connector in Connectors)
            {
                var source = connector.Source;
                var target = connector.Target;
                for (var j = 0; j < target.NeuronCount; j++)
                {
                    var sum = target.Biases[j];
                    for (var i = 0; i < source.NeuronCount; i++)
                        sum += source.Outputs[i] * connector.Weights[i, j];
                    target.Outputs[j] = target.Activate(sum);
                }
            }
            return (double[])outputLayer.Outputs.Clone();
        }

        /// <summary>
        /// Online backpropagation: after each sample the error of every layer is carried back to
        /// the one before it, and each weight and bias steps down the slope of the squared error.
        /// </summary>
        public void Learn(TrainingSet trainingSet, int trainingEpochs)
        {
            var backwards = Connectors.Reverse().ToList();
            for (var epoch = 0; epoch < trainingEpochs; epoch++)
            {
                for (var s = 0; s < trainingSet.TrainingSampleCount; s++)
                {
                    var sample = trainingSet[s];
                    var outputs = Run(sample.InputVector);
                    var errors = new double[outputs.Length];
                    for (var j = 0; j < outputs.Length; j++)
                        errors[j] = sample.OutputVector[j] - outputs[j];
                    foreach (var connector in backwards)
                    {
                        var source = connector.Source;
                        var target = connector.Target;
                        var sourceErrors = new double[source.NeuronCount];
                        for (var j = 0; j < target.NeuronCount; j++)
                        {
                            var delta = errors[j] * target.Slope(target.Outputs[j]);
                            target.Biases[j] += LearningRate * delta;
                            for (var i = 0; i < source.NeuronCount; i++)
                            {
                                sourceErrors[i] += connector.Weights[i, j] * delta;
                                connector.Weights[i, j] += LearningRate * delta * source.Outputs[i];
                            }
                        }
                        errors = sourceErrors;
                    }
                }
            }
        }
    }
}
