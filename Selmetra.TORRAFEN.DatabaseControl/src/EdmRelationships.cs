using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using Selmetra.TORRAFEN.DatabaseControl;

// Marks this assembly as holding the entity classes of the model in SelmetraDatabase.csdl, and declares
// the two associations that the navigation properties of Snapshot, Setup and Waveform name.
[assembly: EdmSchema]
[assembly: EdmRelationship("selmetraModel1", "FK_Setup_0_0", "Snapshot", RelationshipMultiplicity.ZeroOrOne, typeof(Snapshot), "Setup", RelationshipMultiplicity.Many, typeof(Setup), true)]
[assembly: EdmRelationship("selmetraModel1", "FK_Waveform_0_0", "Snapshot", RelationshipMultiplicity.ZeroOrOne, typeof(Snapshot), "Waveform", RelationshipMultiplicity.Many, typeof(Waveform), true)]
