/*
 * Keeps the samples in a queue with a running sum, so N and Mean are cheap to read, while Min and
 * Max scan every sample on each read. With no samples all three report 0.
 */
using System.Collections.Generic;

namespace A2m.Statistics
{
	// Count, mean, minimum and maximum over the last samples added; a window of 0 keeps them all.
	public class DescriptiveStatistics
	{
		private readonly int _window;
		private readonly Queue<double> _samples = new Queue<double>();
		private double _sum;

		public DescriptiveStatistics(int window)
		{
			_window = window;
		}

		public int N { get { return _samples.Count; } }

		public double Mean { get { return _samples.Count > 0 ? _sum / _samples.Count : 0d; } }

		public double Min
		{
			get
			{
				double min = double.MaxValue;
				foreach (double sample in _samples) { if (sample < min) min = sample; }
				return _samples.Count > 0 ? min : 0d;
			}
		}

		public double Max
		{
			get
			{
				double max = double.MinValue;
				foreach (double sample in _samples) { if (sample > max) max = sample; }
				return _samples.Count > 0 ? max : 0d;
			}
		}

		public void Add(double sample)
		{
			_samples.Enqueue(sample);
			_sum += sample;
			// With a window of 3, adding 1, 2, 3 and 4 drops the 1 and leaves a sum of 9 and a
			// mean of 3. A window of 0 or less never drops a sample.
			if (_window > 0 && _samples.Count > _window)
			{
				_sum -= _samples.Dequeue();
			}
		}

		public void Clear()
		{
			_samples.Clear();
			_sum = 0d;
		}
	}
}
