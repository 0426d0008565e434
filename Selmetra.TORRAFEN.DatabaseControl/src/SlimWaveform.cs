/*
 * Holds a read-only copy of one waveform row's metadata and loads its compressed samples only when
 * they are asked for. FromDb reads every waveform of a snapshot without the sample bytes, so
 * CompressedSamples later asks for them through the weak reference messenger with a
 * ReadSamplesFromDatabaseReqMsg. FromWaveform instead takes the bytes from an already loaded
 * entity. DetachSamples drops the bytes so that the next read fetches them again. The remaining
 * helpers turn the nullable raw columns into unit, channel, trace id, trace type and sample format
 * values, and work out an X range from the instrument settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Common.SamplesCompression;
using Selmetra.TORRAFEN.Logger;
using CommunityToolkit.Mvvm.Messaging;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.DatabaseControl
{
  public class SlimWaveform
  {
    public readonly long                WaveformId;
    public readonly long?               SnapshotId;
    public readonly DateTime?           TimeStamp;
    public readonly short?              Channel;
    public readonly short?              TraceResult;
    public readonly short?              MiscSetup;
    public readonly short?              XUnit;
    public readonly short?              YUnit;
    public readonly int?                XDivisions;
    public readonly int?                YDivisions;
    public readonly double?             XScale;
    public readonly double?             YScale;
    public readonly short?              XStep;
    public readonly short?              YStep;
    /// <summary>
    /// Returns the stored X zero exactly as it was read; unlike XScale and XResolution, no
    /// normalization is applied to it.
    /// </summary>
    public          double?             GetRawXZero() => xZero;
    private readonly double?            xZero;
    public readonly double?             YZero;
    public readonly double?             XResolution;
    public readonly double?             YResolution;
    public readonly double?             Xat0;
    public readonly double?             Yat0;
    public readonly short?              TraceType;
    public readonly int?                OverLoad;
    public readonly int?                UnderLoad;
    public readonly int?                Invalid;
    public readonly long?               NumberOfSamples;
    public readonly long?               SampleFormat;
    public readonly short?              TraceId;
    
    //
    //  Note! this is always a copy of the bytes in the database
    //        if you need to modify them, clone them first 
    //
    private byte[] compressedSamples;

    /// <summary>
    /// Private, so instances come only from FromDb and FromWaveform; a null compressedSamples means
    /// the bytes have not been loaded yet.
    /// </summary>
    private SlimWaveform(long      waveformId,    long?  snapshotId, DateTime? timeStamp, short? channel, short? traceResult, short? miscSetup
                       , short?    xUnit,         short? yUnit,      int?      xDivisions,  int?   yDivisions,   double? xScale,    double? yScale
                       , short?    xStep,         short? yStep,      double?   xZero,       double? yZero,       double? xResolution
                       , double?   yResolution,   double? xat0,      double?   yat0,        short?  traceType,   int?      overLoad
                       , int?      underLoad,     int?    invalid,   long?     numberOfSamples
                       , long?     sampleFormat,  short?  traceId,   byte[]   compressedSamples)
    {
      WaveformId        = waveformId;
      SnapshotId        = snapshotId;
      TimeStamp         = timeStamp; 
      Channel           = channel; 
      TraceResult       = traceResult; 
      MiscSetup         = miscSetup;
      XUnit             = xUnit; 
      YUnit             = yUnit; 
      XDivisions        = xDivisions; 
      YDivisions        = yDivisions; 
      // A negative scale is stored as its absolute value and a warning is logged, so -0.5 becomes
      // 0.5.
      XScale            = NormalizeXScale(xScale);
      YScale            = yScale; 
      XStep             = xStep; 
      YStep             = yStep; 
      this.xZero        = xZero; 
      YZero             = yZero; 
      XResolution       = NormalizeXResolution(xResolution);
      YResolution       = yResolution; 
      Xat0              = xat0; 
      Yat0              = yat0; 
      TraceType         = traceType; 
      OverLoad          = overLoad; 
      UnderLoad         = underLoad; 
      Invalid           = invalid; 
      NumberOfSamples   = numberOfSamples; 
      SampleFormat      = sampleFormat; 
      TraceId           = traceId; 
      this.compressedSamples = compressedSamples;
    }

    /// <summary>
    /// Null and non-negative values pass through unchanged; a negative value such as -2e-6 is
    /// logged and returned as 2e-6. Negative zero is not below 0.0, so it passes through as is.
    /// </summary>
    private static double? NormalizeXResolution(double? xResolution)
    {
      if ( xResolution.HasValue && xResolution.Value < 0.0 )
      {
        Log.ForContext("fn", "NormalizeXResolution").Warning($"negative {nameof(xResolution)} {xResolution.Value}");
        return Math.Abs(xResolution.Value);
      }
      return xResolution;
    }
    
    private static double? NormalizeXScale(double? xScale)
    {
      if ( xScale.HasValue && xScale.Value < 0.0 )
      {
        Log.ForContext("fn", "NormalizeXScale").Warning($"negative {nameof(xScale)} {xScale.Value}");
        return Math.Abs(xScale.Value);
      }
      return xScale;
    }

    //
    // Always returns a copy of the database bytes.
    // If you need to modify the bytes, clone them first
    //
    public byte[] CompressedSamples
    {
      get
      {
        // Loads the bytes lazily and caches them in the field, so later reads send no message. If
        // the response is null, nothing is cached and the next read sends the request again.
        if ( compressedSamples == null )
        {
          var request = new ReadSamplesFromDatabaseReqMsg(WaveformId);
          compressedSamples = WeakReferenceMessenger.Default.Send(request).Response;
        }

        return compressedSamples;
      }
    }

    /// <summary>
    /// Each call builds a new compressor and decompresses again, because the result is not cached.
    /// The call also triggers the lazy load of CompressedSamples.
    /// </summary>
    public byte[] GetDecompressedSamples()
    {
      var decompresser = new SamplesCompressor();
      return decompresser.Decompress( CompressedSamples);
    }

    //
    // Required from cache to cap cache memory usage.
    //
    public void DetachSamples()
    {
      // After this, the next CompressedSamples read sends a database request through the
      // messenger, even for an instance built by FromWaveform.
      this.compressedSamples = null;
    }

    /// <summary>
    /// The anonymous projection keeps the Samples column out of the query. The first ToArray runs
    /// the query, so the constructor and its logging run in memory rather than in the query. A
    /// snapshot with no waveforms gives an empty array.
    /// </summary>
    public static SlimWaveform[] FromDb(long snapshotId, selmetraEntities db) => 
      db.Waveforms.Where(_=> _.SnapshotId == snapshotId)
                   .Select(_ => new
                   {
                     _.WaveformId, _.SnapshotId, _.TimeStamp, _.Channel, _.TraceResult, _.MiscSetup 
                   , _.XUnit, _.YUnit, _.XDivisions, _.YDivisions,_.XScale,_.YScale,_.XStep,_.YStep,_.XZero
                   , _.YZero, _.XResolution, _.YResolution,_.Xat0,_.Yat0,_.TraceType
                   , _.OverLoad, _.UnderLoad, _.Invalid, _.NumberOfSamples, _.SampleFormat,_.TraceId
                   }
                  ).ToArray()
                  .Select(r =>  new SlimWaveform( r.WaveformId,    r.SnapshotId, r.TimeStamp   , r.Channel,       r.TraceResult, r.MiscSetup
                                                , r.XUnit,         r.YUnit,       r.XDivisions, r.YDivisions,   r.XScale,      r.YScale
                                                , r.XStep,         r.YStep,       r.XZero,      r.YZero,         r.XResolution
                                                , r.YResolution,   r.Xat0,        r.Yat0,       r.TraceType,     r.OverLoad
                                                , r.UnderLoad,     r.Invalid,     r.NumberOfSamples
                                                , r.SampleFormat,  r.TraceId,     compressedSamples:null))
                  .ToArray();
      
    /// <summary>
    /// Passes the entity's Samples array as it is, so the samples are available without a messenger
    /// request until DetachSamples is called.
    /// </summary>
    public static SlimWaveform FromWaveform(Waveform r) =>
      new SlimWaveform(r.WaveformId,    r.SnapshotId, r.TimeStamp,    r.Channel,   r.TraceResult, r.MiscSetup
                                                , r.XUnit,        r.YUnit,      r.XDivisions, r.YDivisions
                                                , r.XScale,       r.YScale      , r.XStep
                     , r.YStep,        r.XZero,      r.YZero       , r.XResolution,
                                                r.YResolution,    r.Xat0,       r.Yat0,       r.TraceType,   r.OverLoad
                                                , r.UnderLoad,    r.Invalid,    r.NumberOfSamples, r.SampleFormat,r.TraceId,
                                                compressedSamples: r.Samples);

    /// <summary>
    /// A null unit maps to FLUKEUNIT_NONE; any other value is cast straight to SelmetraUnitId.
    /// </summary>
    public SelmetraUnit YUnitOrNone()
    {
      if (YUnit == null)
      {
        return SelmetraUnit.For(SelmetraUnitId.FLUKEUNIT_NONE);
      }

      else
      {
        return SelmetraUnit.For((SelmetraUnitId)YUnit.Value);
      }
    }
    public SelmetraUnit XUnitOrNone()
    {
      if (XUnit == null)
      {
        return SelmetraUnit.For(SelmetraUnitId.FLUKEUNIT_NONE);
      }

      else
      {
        return SelmetraUnit.For((SelmetraUnitId)XUnit.Value);
      }
    }

    /// <summary>
    /// The stored short is cast without checking that it is a defined SourceChannelID.
    /// </summary>
    public SourceChannelID? ChannelEnum()
    {
      if ( Channel is {} value ) return (SourceChannelID?)value;
      return null;
    }

    public SelmetraWaveformID? TraceIdEnum()
    {
      if ( TraceId is {} value ) return (SelmetraWaveformID?)value;
      return null;
    }

    /// <summary>
    /// Unlike IsScopeTrace and IsTrendTrace, this passes the nullable id straight to the extension,
    /// so the result for a missing TraceId is decided there.
    /// </summary>
    public bool IsReferenceTrace() => TraceIdEnum().IsReferenceTrace();
    
    public bool IsScopeTrace() =>
      TraceIdEnum() is {} id && id.IsScopeTrace();

    public bool IsTrendTrace() =>
      TraceIdEnum() is {} id && id.IsTrendTrace();

    /// <summary>
    /// Joins the ranges of every waveform that can supply one. The first Merge receives a null
    /// result. If the sequence is empty, or every waveform is a reference trace or lacks X zero,
    /// divisions or scale, defaultRange is returned.
    /// </summary>
    public static DoubleRange GetXRangeFromInstrumentOrDefault(IEnumerable<SlimWaveform> waveforms, DoubleRange defaultRange)
    {
      DoubleRange result = null;
      foreach ( var w in waveforms )
      {
        if ( w.GetXRangeFromInstrument(out var range) )
          result = range.Merge(result);
      }

      return result ?? defaultRange;
    }

    private bool GetXRangeFromInstrument(out DoubleRange range)
    {
      if ( IsReferenceTrace())
      {
        range = null;
        return false;
      }

      // The range spans the number of divisions times the scale per division, starting at X zero.
      // For example, xZero -0.01, 10 divisions and scale 0.002 give a width of 0.02 and a range
      // from -0.01 to 0.01.
      if ( xZero is {} _xzero 
        &&  XDivisions is {}    _divs 
        &&  XScale is {}        _xscale )
      {
        var width = _divs * _xscale;
        range = new DoubleRange(_xzero, _xzero + width);
        return true;
      }

      range = null;
      return false;
    }
    
    public bool IsReadingTrace()
    {
      if ( IsScopeTrace() )
      {
        // A scope trace counts as a reading trace unless it has exactly 300 or 3000 samples. For
        // example, 3000 gives false, while 1024 gives true. A null NumberOfSamples also differs
        // from both, so it gives true.
        if (    NumberOfSamples != 300L
             && NumberOfSamples != 3000L 
           )
        {
          return true;
        }
      }
      return false;
    }

    public bool IsPersistanceTrace() =>
      TraceIdEnum() is { } id && id.IsPersistenceTrace();

    public double YAt0OrDefault() => Yat0 ?? 0.0;
    
    public double YDivisionsOrDefault() => YDivisions ?? 0;

    /// <summary>
    /// Returns null when YScale is missing; otherwise the value is treated as a size per division,
    /// with the unit falling back to FLUKEUNIT_NONE when YUnit is null.
    /// </summary>
    public YScale? YScaleOrDefault() => 
      YScale is {} yScale ? Selmetra.TORRAFEN.Common.YScale.FromDivSize(yScale, YUnitOrNone().Id) : null;

    /// <summary>
    /// A missing timestamp becomes default(DateTime), which is DateTime.MinValue.
    /// </summary>
    public DateTime TimestampOrDefault => TimeStamp ?? default;

    /// <summary>
    /// Caches the decoded format so that repeated reads reuse one instance.
    /// </summary>
    private SampleFormat sampleFormatDecoded;
    public SampleFormat SampleFormatDecoded
    {
      get
      {
        if ( SampleFormat is not {} value )
          return null;
        // The decoded object is rebuilt when none is cached or when its Value no longer matches
        // the column. The cast to byte passes only the low eight bits of the stored long.
        if ( sampleFormatDecoded == null || (long)sampleFormatDecoded.Value != SampleFormat.Value )
        {
          sampleFormatDecoded = new SampleFormat( (byte)SampleFormat.Value );
        }
        return sampleFormatDecoded;
      }
    }
    
    public TraceType? TraceTypeEnum()
    {
      // A missing trace type gives null. A stored value that is not defined in TraceType throws
      // NotImplementedException instead of returning an unnamed enum value.
      if ( TraceType is {} value )
      {
        var asInt = (int)value;
        if ( !Enum.IsDefined(typeof(TraceType), asInt) )
          throw new NotImplementedException($"invalid trace type value {asInt}");
        return (TraceType)asInt;
      }

      return null;
    }
  }
}
