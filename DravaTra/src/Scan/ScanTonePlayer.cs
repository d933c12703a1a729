namespace DravaTra.Scan;

/// <summary>
/// Scan tones as short synthesized WAV clips (16-bit mono, 22 050 Hz) handed to the platform's player: one high
/// beep for success, a softer one for information, two low beeps for a refused code and a long low one for a fault.
/// </summary>
public sealed class ScanTonePlayer(Action<byte[]> play)
{
    private const int Rate = 22050;
    private readonly Dictionary<ScanTone, byte[]> _clips = [];

    public void Play(ScanTone tone)
    {
        byte[] clip;
        lock (_clips)
            if (!_clips.TryGetValue(tone, out clip!))
                _clips[tone] = clip = tone switch
                {
                    ScanTone.Success => Wav((1800, 90)),
                    ScanTone.Neutral => Wav((1200, 60)),
                    ScanTone.Error => Wav((440, 120), (0, 60), (440, 120)),
                    _ => Wav((220, 450)),
                };
        play(clip);
    }

    /// <summary>A WAV file of (frequency Hz, milliseconds) parts; frequency 0 is silence. Each part fades in and out over 5 ms to avoid clicks.</summary>
    private static byte[] Wav(params (int Hz, int Ms)[] parts)
    {
        var samples = new List<short>();
        foreach (var (hz, ms) in parts)
        {
            var n = Rate * ms / 1000;
            var fade = Rate / 200;
            for (var i = 0; i < n; i++)
            {
                var env = Math.Min(1.0, Math.Min(i, n - 1 - i) / (double)fade);
                samples.Add(hz == 0 ? (short)0 : (short)(Math.Sin(2 * Math.PI * hz * i / Rate) * env * short.MaxValue * 0.5));
            }
        }
        using var ms2 = new MemoryStream();
        using var w = new BinaryWriter(ms2);
        var data = samples.Count * 2;
        w.Write("RIFF"u8); w.Write(36 + data); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(Rate); w.Write(Rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(data);
        foreach (var s in samples) w.Write(s);
        w.Flush();
        return ms2.ToArray();
    }
}
