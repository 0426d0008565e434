#pragma warning disable 1591

namespace Selmetra.TORRAFEN.DatabaseControl
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="selmetraModel1", Name="Waveform")]
    public class Waveform : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Waveform object.
        /// </summary>
        /// <param name="waveformId">Initial value of the WaveformId property.</param>
        public static Waveform CreateWaveform(global::System.Int64 waveformId)
        {
            Waveform waveform = new Waveform();
            waveform.WaveformId = waveformId;
            return waveform;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 WaveformId
        {
            get
            {
                return _WaveformId;
            }
            set
            {
                if (_WaveformId != value)
                {
                    ReportPropertyChanging("WaveformId");
                    _WaveformId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "WaveformId");
                    ReportPropertyChanged("WaveformId");
                }
            }
        }
        private global::System.Int64 _WaveformId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> SnapshotId
        {
            get
            {
                return _SnapshotId;
            }
            set
            {
                ReportPropertyChanging("SnapshotId");
                _SnapshotId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SnapshotId");
                ReportPropertyChanged("SnapshotId");
            }
        }
        private global::System.Nullable<global::System.Int64> _SnapshotId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.DateTime> TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimeStamp");
                ReportPropertyChanged("TimeStamp");
            }
        }
        private global::System.Nullable<global::System.DateTime> _TimeStamp;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> Channel
        {
            get
            {
                return _Channel;
            }
            set
            {
                ReportPropertyChanging("Channel");
                _Channel = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Channel");
                ReportPropertyChanged("Channel");
            }
        }
        private global::System.Nullable<global::System.Int16> _Channel;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> TraceResult
        {
            get
            {
                return _TraceResult;
            }
            set
            {
                ReportPropertyChanging("TraceResult");
                _TraceResult = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TraceResult");
                ReportPropertyChanged("TraceResult");
            }
        }
        private global::System.Nullable<global::System.Int16> _TraceResult;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> MiscSetup
        {
            get
            {
                return _MiscSetup;
            }
            set
            {
                ReportPropertyChanging("MiscSetup");
                _MiscSetup = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MiscSetup");
                ReportPropertyChanged("MiscSetup");
            }
        }
        private global::System.Nullable<global::System.Int16> _MiscSetup;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> XUnit
        {
            get
            {
                return _XUnit;
            }
            set
            {
                ReportPropertyChanging("XUnit");
                _XUnit = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "XUnit");
                ReportPropertyChanged("XUnit");
            }
        }
        private global::System.Nullable<global::System.Int16> _XUnit;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> YUnit
        {
            get
            {
                return _YUnit;
            }
            set
            {
                ReportPropertyChanging("YUnit");
                _YUnit = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "YUnit");
                ReportPropertyChanged("YUnit");
            }
        }
        private global::System.Nullable<global::System.Int16> _YUnit;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> XDivisions
        {
            get
            {
                return _XDivisions;
            }
            set
            {
                ReportPropertyChanging("XDivisions");
                _XDivisions = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "XDivisions");
                ReportPropertyChanged("XDivisions");
            }
        }
        private global::System.Nullable<global::System.Int32> _XDivisions;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> YDivisions
        {
            get
            {
                return _YDivisions;
            }
            set
            {
                ReportPropertyChanging("YDivisions");
                _YDivisions = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "YDivisions");
                ReportPropertyChanged("YDivisions");
            }
        }
        private global::System.Nullable<global::System.Int32> _YDivisions;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> XScale
        {
            get
            {
                return _XScale;
            }
            set
            {
                ReportPropertyChanging("XScale");
                _XScale = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "XScale");
                ReportPropertyChanged("XScale");
            }
        }
        private global::System.Nullable<double> _XScale;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> YScale
        {
            get
            {
                return _YScale;
            }
            set
            {
                ReportPropertyChanging("YScale");
                _YScale = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "YScale");
                ReportPropertyChanged("YScale");
            }
        }
        private global::System.Nullable<double> _YScale;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> XStep
        {
            get
            {
                return _XStep;
            }
            set
            {
                ReportPropertyChanging("XStep");
                _XStep = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "XStep");
                ReportPropertyChanged("XStep");
            }
        }
        private global::System.Nullable<global::System.Int16> _XStep;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> YStep
        {
            get
            {
                return _YStep;
            }
            set
            {
                ReportPropertyChanging("YStep");
                _YStep = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "YStep");
                ReportPropertyChanged("YStep");
            }
        }
        private global::System.Nullable<global::System.Int16> _YStep;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> XZero
        {
            get
            {
                return _XZero;
            }
            set
            {
                ReportPropertyChanging("XZero");
                _XZero = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "XZero");
                ReportPropertyChanged("XZero");
            }
        }
        private global::System.Nullable<double> _XZero;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> YZero
        {
            get
            {
                return _YZero;
            }
            set
            {
                ReportPropertyChanging("YZero");
                _YZero = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "YZero");
                ReportPropertyChanged("YZero");
            }
        }
        private global::System.Nullable<double> _YZero;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> XResolution
        {
            get
            {
                return _XResolution;
            }
            set
            {
                ReportPropertyChanging("XResolution");
                _XResolution = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "XResolution");
                ReportPropertyChanged("XResolution");
            }
        }
        private global::System.Nullable<double> _XResolution;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> YResolution
        {
            get
            {
                return _YResolution;
            }
            set
            {
                ReportPropertyChanging("YResolution");
                _YResolution = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "YResolution");
                ReportPropertyChanged("YResolution");
            }
        }
        private global::System.Nullable<double> _YResolution;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> Xat0
        {
            get
            {
                return _Xat0;
            }
            set
            {
                ReportPropertyChanging("Xat0");
                _Xat0 = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Xat0");
                ReportPropertyChanged("Xat0");
            }
        }
        private global::System.Nullable<double> _Xat0;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<double> Yat0
        {
            get
            {
                return _Yat0;
            }
            set
            {
                ReportPropertyChanging("Yat0");
                _Yat0 = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Yat0");
                ReportPropertyChanged("Yat0");
            }
        }
        private global::System.Nullable<double> _Yat0;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> TraceType
        {
            get
            {
                return _TraceType;
            }
            set
            {
                ReportPropertyChanging("TraceType");
                _TraceType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TraceType");
                ReportPropertyChanged("TraceType");
            }
        }
        private global::System.Nullable<global::System.Int16> _TraceType;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> OverLoad
        {
            get
            {
                return _OverLoad;
            }
            set
            {
                ReportPropertyChanging("OverLoad");
                _OverLoad = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OverLoad");
                ReportPropertyChanged("OverLoad");
            }
        }
        private global::System.Nullable<global::System.Int32> _OverLoad;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> UnderLoad
        {
            get
            {
                return _UnderLoad;
            }
            set
            {
                ReportPropertyChanging("UnderLoad");
                _UnderLoad = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UnderLoad");
                ReportPropertyChanged("UnderLoad");
            }
        }
        private global::System.Nullable<global::System.Int32> _UnderLoad;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> Invalid
        {
            get
            {
                return _Invalid;
            }
            set
            {
                ReportPropertyChanging("Invalid");
                _Invalid = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Invalid");
                ReportPropertyChanged("Invalid");
            }
        }
        private global::System.Nullable<global::System.Int32> _Invalid;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> NumberOfSamples
        {
            get
            {
                return _NumberOfSamples;
            }
            set
            {
                ReportPropertyChanging("NumberOfSamples");
                _NumberOfSamples = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumberOfSamples");
                ReportPropertyChanged("NumberOfSamples");
            }
        }
        private global::System.Nullable<global::System.Int64> _NumberOfSamples;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Byte[] Samples
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Samples);
            }
            set
            {
                ReportPropertyChanging("Samples");
                _Samples = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Samples");
                ReportPropertyChanged("Samples");
            }
        }
        private global::System.Byte[] _Samples;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> SampleFormat
        {
            get
            {
                return _SampleFormat;
            }
            set
            {
                ReportPropertyChanging("SampleFormat");
                _SampleFormat = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SampleFormat");
                ReportPropertyChanged("SampleFormat");
            }
        }
        private global::System.Nullable<global::System.Int64> _SampleFormat;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int16> TraceId
        {
            get
            {
                return _TraceId;
            }
            set
            {
                ReportPropertyChanging("TraceId");
                _TraceId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TraceId");
                ReportPropertyChanged("TraceId");
            }
        }
        private global::System.Nullable<global::System.Int16> _TraceId;

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("selmetraModel1", "FK_Waveform_0_0", "Snapshot")]
        public Snapshot Snapshot
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Snapshot>("selmetraModel1.FK_Waveform_0_0", "Snapshot").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Snapshot>("selmetraModel1.FK_Waveform_0_0", "Snapshot").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<Snapshot> SnapshotReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Snapshot>("selmetraModel1.FK_Waveform_0_0", "Snapshot");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Snapshot>("selmetraModel1.FK_Waveform_0_0", "Snapshot", value);
                }
            }
        }

        #endregion
    }

    #endregion
}
