using System;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="selmetraModel1", Name="Setup")]
    [global::System.Serializable()]
    public partial class Setup : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Setup object.
        /// </summary>
        /// <param name="setupId">Initial value of the SetupId property.</param>
        public static Setup CreateSetup(global::System.Int64 setupId)
        {
            Setup setup = new Setup();
            setup.SetupId = setupId;
            return setup;
        }

        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.Int64 SetupId
        {
            get
            {
                return _SetupId;
            }
            set
            {
                if (_SetupId != value)
                {
                    OnSetupIdChanging(value);
                    ReportPropertyChanging("SetupId");
                    _SetupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SetupId");
                    ReportPropertyChanged("SetupId");
                    OnSetupIdChanged();
                }
            }
        }
        private global::System.Int64 _SetupId;
        partial void OnSetupIdChanging(global::System.Int64 value);
        partial void OnSetupIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Int64> SnapshotId
        {
            get
            {
                return _SnapshotId;
            }
            set
            {
                OnSnapshotIdChanging(value);
                ReportPropertyChanging("SnapshotId");
                _SnapshotId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SnapshotId");
                ReportPropertyChanged("SnapshotId");
                OnSnapshotIdChanged();
            }
        }
        private Nullable<global::System.Int64> _SnapshotId;
        partial void OnSnapshotIdChanging(Nullable<global::System.Int64> value);
        partial void OnSnapshotIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.DateTime> TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                OnTimeStampChanging(value);
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimeStamp");
                ReportPropertyChanged("TimeStamp");
                OnTimeStampChanged();
            }
        }
        private Nullable<global::System.DateTime> _TimeStamp;
        partial void OnTimeStampChanging(Nullable<global::System.DateTime> value);
        partial void OnTimeStampChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Int64> Number
        {
            get
            {
                return _Number;
            }
            set
            {
                OnNumberChanging(value);
                ReportPropertyChanging("Number");
                _Number = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Number");
                ReportPropertyChanged("Number");
                OnNumberChanged();
            }
        }
        private Nullable<global::System.Int64> _Number;
        partial void OnNumberChanging(Nullable<global::System.Int64> value);
        partial void OnNumberChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Int64> ContentType
        {
            get
            {
                return _ContentType;
            }
            set
            {
                OnContentTypeChanging(value);
                ReportPropertyChanging("ContentType");
                _ContentType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ContentType");
                ReportPropertyChanged("ContentType");
                OnContentTypeChanged();
            }
        }
        private Nullable<global::System.Int64> _ContentType;
        partial void OnContentTypeChanging(Nullable<global::System.Int64> value);
        partial void OnContentTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.Byte[] Data
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Data);
            }
            set
            {
                OnDataChanging(value);
                ReportPropertyChanging("Data");
                _Data = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Data");
                ReportPropertyChanged("Data");
                OnDataChanged();
            }
        }
        private global::System.Byte[] _Data;
        partial void OnDataChanging(global::System.Byte[] value);
        partial void OnDataChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String InstrumentType
        {
            get
            {
                return _InstrumentType;
            }
            set
            {
                OnInstrumentTypeChanging(value);
                ReportPropertyChanging("InstrumentType");
                _InstrumentType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "InstrumentType");
                ReportPropertyChanged("InstrumentType");
                OnInstrumentTypeChanged();
            }
        }
        private global::System.String _InstrumentType;
        partial void OnInstrumentTypeChanging(global::System.String value);
        partial void OnInstrumentTypeChanged();
        #endregion


        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("selmetraModel1", "FK_Setup_0_0", "Snapshot")]
        public Snapshot Snapshot
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Snapshot>("selmetraModel1.FK_Setup_0_0", "Snapshot").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Snapshot>("selmetraModel1.FK_Setup_0_0", "Snapshot").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Snapshot> SnapshotReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Snapshot>("selmetraModel1.FK_Setup_0_0", "Snapshot");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Snapshot>("selmetraModel1.FK_Setup_0_0", "Snapshot", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="selmetraModel1", Name="Snapshot")]
    [global::System.Serializable()]
    public partial class Snapshot : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Snapshot object.
        /// </summary>
        /// <param name="snapshotId">Initial value of the SnapshotId property.</param>
        public static Snapshot CreateSnapshot(global::System.Int64 snapshotId)
        {
            Snapshot snapshot = new Snapshot();
            snapshot.SnapshotId = snapshotId;
            return snapshot;
        }

        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.Int64 SnapshotId
        {
            get
            {
                return _SnapshotId;
            }
            set
            {
                if (_SnapshotId != value)
                {
                    OnSnapshotIdChanging(value);
                    ReportPropertyChanging("SnapshotId");
                    _SnapshotId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SnapshotId");
                    ReportPropertyChanged("SnapshotId");
                    OnSnapshotIdChanged();
                }
            }
        }
        private global::System.Int64 _SnapshotId;
        partial void OnSnapshotIdChanging(global::System.Int64 value);
        partial void OnSnapshotIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.Byte[] Screen
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Screen);
            }
            set
            {
                OnScreenChanging(value);
                ReportPropertyChanging("Screen");
                _Screen = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Screen");
                ReportPropertyChanged("Screen");
                OnScreenChanged();
            }
        }
        private global::System.Byte[] _Screen;
        partial void OnScreenChanging(global::System.Byte[] value);
        partial void OnScreenChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.DateTime> TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                OnTimeStampChanging(value);
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimeStamp");
                ReportPropertyChanged("TimeStamp");
                OnTimeStampChanged();
            }
        }
        private Nullable<global::System.DateTime> _TimeStamp;
        partial void OnTimeStampChanging(Nullable<global::System.DateTime> value);
        partial void OnTimeStampChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String Comments
        {
            get
            {
                return _Comments;
            }
            set
            {
                OnCommentsChanging(value);
                ReportPropertyChanging("Comments");
                _Comments = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Comments");
                ReportPropertyChanged("Comments");
                OnCommentsChanged();
            }
        }
        private global::System.String _Comments;
        partial void OnCommentsChanging(global::System.String value);
        partial void OnCommentsChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String Location
        {
            get
            {
                return _Location;
            }
            set
            {
                OnLocationChanging(value);
                ReportPropertyChanging("Location");
                _Location = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Location");
                ReportPropertyChanged("Location");
                OnLocationChanged();
            }
        }
        private global::System.String _Location;
        partial void OnLocationChanging(global::System.String value);
        partial void OnLocationChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Boolean> New
        {
            get
            {
                return _New;
            }
            set
            {
                OnNewChanging(value);
                ReportPropertyChanging("New");
                _New = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "New");
                ReportPropertyChanged("New");
                OnNewChanged();
            }
        }
        private Nullable<global::System.Boolean> _New;
        partial void OnNewChanging(Nullable<global::System.Boolean> value);
        partial void OnNewChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String Title
        {
            get
            {
                return _Title;
            }
            set
            {
                OnTitleChanging(value);
                ReportPropertyChanging("Title");
                _Title = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Title");
                ReportPropertyChanged("Title");
                OnTitleChanged();
            }
        }
        private global::System.String _Title;
        partial void OnTitleChanging(global::System.String value);
        partial void OnTitleChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String SubTitle
        {
            get
            {
                return _SubTitle;
            }
            set
            {
                OnSubTitleChanging(value);
                ReportPropertyChanging("SubTitle");
                _SubTitle = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "SubTitle");
                ReportPropertyChanged("SubTitle");
                OnSubTitleChanged();
            }
        }
        private global::System.String _SubTitle;
        partial void OnSubTitleChanging(global::System.String value);
        partial void OnSubTitleChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String CompanyName
        {
            get
            {
                return _CompanyName;
            }
            set
            {
                OnCompanyNameChanging(value);
                ReportPropertyChanging("CompanyName");
                _CompanyName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "CompanyName");
                ReportPropertyChanged("CompanyName");
                OnCompanyNameChanged();
            }
        }
        private global::System.String _CompanyName;
        partial void OnCompanyNameChanging(global::System.String value);
        partial void OnCompanyNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String CompanyInfo
        {
            get
            {
                return _CompanyInfo;
            }
            set
            {
                OnCompanyInfoChanging(value);
                ReportPropertyChanging("CompanyInfo");
                _CompanyInfo = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "CompanyInfo");
                ReportPropertyChanged("CompanyInfo");
                OnCompanyInfoChanged();
            }
        }
        private global::System.String _CompanyInfo;
        partial void OnCompanyInfoChanging(global::System.String value);
        partial void OnCompanyInfoChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String ContactPerson
        {
            get
            {
                return _ContactPerson;
            }
            set
            {
                OnContactPersonChanging(value);
                ReportPropertyChanging("ContactPerson");
                _ContactPerson = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ContactPerson");
                ReportPropertyChanged("ContactPerson");
                OnContactPersonChanged();
            }
        }
        private global::System.String _ContactPerson;
        partial void OnContactPersonChanging(global::System.String value);
        partial void OnContactPersonChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String ContactInfo
        {
            get
            {
                return _ContactInfo;
            }
            set
            {
                OnContactInfoChanging(value);
                ReportPropertyChanging("ContactInfo");
                _ContactInfo = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ContactInfo");
                ReportPropertyChanged("ContactInfo");
                OnContactInfoChanged();
            }
        }
        private global::System.String _ContactInfo;
        partial void OnContactInfoChanging(global::System.String value);
        partial void OnContactInfoChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String TestDevice
        {
            get
            {
                return _TestDevice;
            }
            set
            {
                OnTestDeviceChanging(value);
                ReportPropertyChanging("TestDevice");
                _TestDevice = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "TestDevice");
                ReportPropertyChanged("TestDevice");
                OnTestDeviceChanged();
            }
        }
        private global::System.String _TestDevice;
        partial void OnTestDeviceChanging(global::System.String value);
        partial void OnTestDeviceChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Boolean> IsReplay
        {
            get
            {
                return _IsReplay;
            }
            set
            {
                OnIsReplayChanging(value);
                ReportPropertyChanging("IsReplay");
                _IsReplay = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsReplay");
                ReportPropertyChanged("IsReplay");
                OnIsReplayChanged();
            }
        }
        private Nullable<global::System.Boolean> _IsReplay;
        partial void OnIsReplayChanging(Nullable<global::System.Boolean> value);
        partial void OnIsReplayChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Int64> ReplayIndex
        {
            get
            {
                return _ReplayIndex;
            }
            set
            {
                OnReplayIndexChanging(value);
                ReportPropertyChanging("ReplayIndex");
                _ReplayIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReplayIndex");
                ReportPropertyChanged("ReplayIndex");
                OnReplayIndexChanged();
            }
        }
        private Nullable<global::System.Int64> _ReplayIndex;
        partial void OnReplayIndexChanging(Nullable<global::System.Int64> value);
        partial void OnReplayIndexChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Int64> ReplayId
        {
            get
            {
                return _ReplayId;
            }
            set
            {
                OnReplayIdChanging(value);
                ReportPropertyChanging("ReplayId");
                _ReplayId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReplayId");
                ReportPropertyChanged("ReplayId");
                OnReplayIdChanged();
            }
        }
        private Nullable<global::System.Int64> _ReplayId;
        partial void OnReplayIdChanging(Nullable<global::System.Int64> value);
        partial void OnReplayIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Boolean> HasScreen
        {
            get
            {
                return _HasScreen;
            }
            set
            {
                OnHasScreenChanging(value);
                ReportPropertyChanging("HasScreen");
                _HasScreen = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "HasScreen");
                ReportPropertyChanged("HasScreen");
                OnHasScreenChanged();
            }
        }
        private Nullable<global::System.Boolean> _HasScreen;
        partial void OnHasScreenChanging(Nullable<global::System.Boolean> value);
        partial void OnHasScreenChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String Instrument
        {
            get
            {
                return _Instrument;
            }
            set
            {
                OnInstrumentChanging(value);
                ReportPropertyChanging("Instrument");
                _Instrument = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Instrument");
                ReportPropertyChanged("Instrument");
                OnInstrumentChanged();
            }
        }
        private global::System.String _Instrument;
        partial void OnInstrumentChanging(global::System.String value);
        partial void OnInstrumentChanged();
        #endregion


        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("selmetraModel1", "FK_Setup_0_0", "Setup")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Setup> Setups
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Setup>("selmetraModel1.FK_Setup_0_0", "Setup");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Setup>("selmetraModel1.FK_Setup_0_0", "Setup", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("selmetraModel1", "FK_Waveform_0_0", "Waveform")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Waveform> Waveforms
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Waveform>("selmetraModel1.FK_Waveform_0_0", "Waveform");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Waveform>("selmetraModel1.FK_Waveform_0_0", "Waveform", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="selmetraModel1", Name="Version")]
    [global::System.Serializable()]
    public partial class Version : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Version object.
        /// </summary>
        /// <param name="versionId">Initial value of the VersionId property.</param>
        public static Version CreateVersion(global::System.Int64 versionId)
        {
            Version version = new Version();
            version.VersionId = versionId;
            return version;
        }

        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.Int64 VersionId
        {
            get
            {
                return _VersionId;
            }
            set
            {
                if (_VersionId != value)
                {
                    OnVersionIdChanging(value);
                    ReportPropertyChanging("VersionId");
                    _VersionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "VersionId");
                    ReportPropertyChanged("VersionId");
                    OnVersionIdChanged();
                }
            }
        }
        private global::System.Int64 _VersionId;
        partial void OnVersionIdChanging(global::System.Int64 value);
        partial void OnVersionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public Nullable<global::System.Int32> Number
        {
            get
            {
                return _Number;
            }
            set
            {
                OnNumberChanging(value);
                ReportPropertyChanging("Number");
                _Number = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Number");
                ReportPropertyChanged("Number");
                OnNumberChanged();
            }
        }
        private Nullable<global::System.Int32> _Number;
        partial void OnNumberChanging(Nullable<global::System.Int32> value);
        partial void OnNumberChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMember()]
        public global::System.String Info
        {
            get
            {
                return _Info;
            }
            set
            {
                OnInfoChanging(value);
                ReportPropertyChanging("Info");
                _Info = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Info");
                ReportPropertyChanged("Info");
                OnInfoChanged();
            }
        }
        private global::System.String _Info;
        partial void OnInfoChanging(global::System.String value);
        partial void OnInfoChanged();
        #endregion

    }

    #endregion

}
