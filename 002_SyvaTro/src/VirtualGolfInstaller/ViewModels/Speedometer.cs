/*
 * Gives a rolling rate estimate. Measure adds distance and elapsed wall-clock time to a pending
 * sample until it spans at least the resolution in seconds, then stores it in a fixed-size ring.
 * Speed averages the per-sample rates.
 */
using System;
using System.Linq;

namespace SyvaTro.VirtualGolfInstaller.ViewModels;

internal class Speedometer
{
    private readonly double _resolution;
    private readonly (TimeSpan time, double distance)[] _distances;
    private int _index;
    private int _count;
    private (TimeSpan time, double distance) _sample;
    private DateTime _prev = DateTime.Now;

    public Speedometer(int samples = 30, double resolution = 1.0)
    {
        _resolution = resolution;
        _distances = new (TimeSpan, double)[samples];
    }

    /// <summary>
    /// Average throws on an empty sequence, so Speed is read only after Measure has returned a
    /// positive count.
    /// </summary>
    public double Speed => _distances.Take(_count).Average(tuple => tuple.distance / tuple.time.TotalSeconds);

    public int Measure(double distance)
    {
        var now = DateTime.Now;
        var elapsed = now - _prev;
        _prev = now;

        // Example with resolution 1: calls after 0.4 s with 100 and after 0.7 s with 200 give a
        // 1.1 s, 300-unit sample, about 273 per second.
        _sample = (_sample.time + elapsed, _sample.distance + distance);
        if (_sample.time.TotalSeconds >= _resolution)
        {
            _distances[_index] = _sample;

            // Wrapping overwrites the oldest sample once the ring is full; the count stops at its
            // length.
            _index = (_index + 1) % _distances.Length;
            _sample = default;

            if (_count < _distances.Length)
                _count += 1;
        }

        return _count;
    }
}
