/*
 * Wraps a workflow node, or a raw value with a description and an optional image, as an image
 * combo box item. Equality and hashing depend only on Value, so items built from different nodes
 * with the same name and display name are treated as the same entry.
 */
using System;
using System.Drawing;
using Image = System.Drawing.Image;
using Allalio.Bf.Client.Utils;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Controls.TableNavigator.Data;
using Allalio.Components.Data;
using Allalio.Configuration.Images;
using Allalio.TableManager.Configuration;
// ReSharper disable CheckNamespace
namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow
{
    public class BfcEntityWorkflowItem : IAllalioImageComboBoxItem, IEquatable<BfcEntityWorkflowItem>
    {
        public BfcEntityWorkflowItem( ICfgBaseEntityWorkflowNode node )
        {
            Value = new AllalioLookupValue( node.Name, node.DisplayName );
            Description = node.DisplayName;

            // Reason nodes never get an image here; other nodes take the small image when they are
            // image holders.
            if ( !( node is ICfgEntityWorkflowReason ) )
                Image = ( node as ICfgImageHolder ).With( i => i.SmallImageSafe() );

        }

        public BfcEntityWorkflowItem( object value, string description, Image image = null )
        {
            Value = new AllalioLookupValue( value, description );
            Description = description;
            Image = image;
        }

        public object Value { get; set; }

        public string Description { get; set; }
        
        public Image Image { get; set; }

        public override bool Equals( object obj )
        {
            return Equals( obj as BfcEntityWorkflowItem );
        }

        public override int GetHashCode()
        {
            // A null Value hashes to 0, consistent with Equals, where two null Values compare
            // equal.
            if ( Value != null )
                return Value.GetHashCode();
            return 0;
        }

        public bool Equals( BfcEntityWorkflowItem other )
        {
            if ( other == null )
                return false;

            // Description and Image are ignored, so only the wrapped value decides equality.
            return Equals( Value, other.Value );
        }
    }
}
