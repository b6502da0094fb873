using System;
using System.Linq;

namespace SyvaTro.VirtualGolfInstaller.ViewModels;

internal class Speedometer
{
    private readonly double _resolution;
    private readonly (TimeSpan time, double distance)[] _distances;
    private int _i;
    private int _c;
    private (TimeSpan time, double distance) _sample;
    private DateTime _prev = DateTime.Now;

    public Speedometer(int samples = 30, double resolution = 1.0)
    {
        _resolution = resolution;
        _distances = new (TimeSpan, double)[samples];
    }

    public double Speed => _distances.Take(_c).Average(tuple => tuple.distance / tuple.time.TotalSeconds);

    public int Measure(double distance)
    {
        var now = DateTime.Now;
        var elapsed = now - _prev;
        _prev = now;

        _sample = (_sample.time + elapsed, _sample.distance + distance);
        if (_sample.time.TotalSeconds >= _resolution)
        {
            _distances[_i] = _sample;

            _i = (_i + 1) % _distances.Length;
            _sample = default;

            if (_c < _distances.Length)
                _c += 1;
        }

        return _c;
    }
}
