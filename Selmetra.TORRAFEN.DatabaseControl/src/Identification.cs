using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    /// <summary>
    /// There are no comments for Identification in the schema.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="selmetraModel1", Name="Identification")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Identification : EntityObject
    {
        /// <summary>
        /// Create a new Identification object.
        /// </summary>
        /// <param name="identificationId">Initial value of the IdentificationId property.</param>
        public static Identification CreateIdentification(long identificationId)
        {
            // Only the key is set; all other properties stay null until assigned.
            Identification identification = new Identification();
            identification.IdentificationId = identificationId;
            return identification;
        }
        /// <summary>
        /// There are no comments for Property IdentificationId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long IdentificationId
        {
            get
            {
                return _IdentificationId;
            }
            set
            {
                // Change events fire only when the key really changes, so assigning the same id
                // leaves the entity unmodified.
                if (_IdentificationId != value)
                {
                    ReportPropertyChanging("IdentificationId");
                    // The key is not nullable, so SetValidValue takes no nullable flag here.
                    _IdentificationId = StructuralObject.SetValidValue(value, "IdentificationId");
                    ReportPropertyChanged("IdentificationId");
                }
            }
        }
        private long _IdentificationId;

        /// <summary>
        /// There are no comments for Property Model in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Model
        {
            get
            {
                return _Model;
            }
            set
            {
                // Unlike the key, these setters report a change even for the same value, marking
                // the property modified.
                ReportPropertyChanging("Model");
                // The true argument allows null, matching IsNullable=true on the attribute.
                _Model = StructuralObject.SetValidValue(value, true, "Model");
                ReportPropertyChanged("Model");
            }
        }
        private global::System.String _Model;

        /// <summary>
        /// There are no comments for Property SoftwareVersion in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SoftwareVersion
        {
            get
            {
                return _SoftwareVersion;
            }
            set
            {
                ReportPropertyChanging("SoftwareVersion");
                _SoftwareVersion = StructuralObject.SetValidValue(value, true, "SoftwareVersion");
                ReportPropertyChanged("SoftwareVersion");
            }
        }
        private global::System.String _SoftwareVersion;

        /// <summary>
        /// There are no comments for Property CreationDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> CreationDate
        {
            get
            {
                return _CreationDate;
            }
            set
            {
                ReportPropertyChanging("CreationDate");
                // A null date is allowed and stored as NULL.
                _CreationDate = StructuralObject.SetValidValue(value, "CreationDate");
                ReportPropertyChanged("CreationDate");
            }
        }
        private Nullable<global::System.DateTime> _CreationDate;

        /// <summary>
        /// There are no comments for Property Languages in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Languages
        {
            get
            {
                return _Languages;
            }
            set
            {
                ReportPropertyChanging("Languages");
                _Languages = StructuralObject.SetValidValue(value, true, "Languages");
                ReportPropertyChanged("Languages");
            }
        }
        private global::System.String _Languages;
    }
}
