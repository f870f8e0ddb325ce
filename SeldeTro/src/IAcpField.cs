using System;
using SeldeTro.UndoRedo;

namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for a codeplug field
    /// </summary>
    public interface IAcpField : IAcpConstraints, IAcpCommon, IComparable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IAcpField"/> is editable.
        /// </summary>
        /// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
        bool Editable { get; set; }

        /// <summary>
        /// Check to see if object value is valid.
        /// </summary>
        bool Valid { get; set; }

        /// <summary>
        /// Check to see if object is visible.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Check to see if object is applicable.
        /// </summary>
        bool Applicable { get; set; }

        /// <summary>
        /// Set when the model tiering hides or restricts this field.
        /// </summary>
        bool TieredOut { get; set; }

        /// <summary>
        /// Copies the value of the source field and returns the task so the copy can be undone.
        /// </summary>
        UndoableTask CopyValueOf(IAcpField source);

        /// <summary>
        /// Gets or sets the is applicable.
        /// </summary>
        /// <value>The is applicable.</value>
        StateConstraint IsApplicable {get;set;}

        /// <summary>
        /// Gets or sets the is valid.
        /// </summary>
        /// <value>The is valid.</value>
        StateConstraint IsValid { get; set; }

        /// <summary>
        /// Adds the dependent object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        bool AddDependentObject(IAcpField obj);

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        string Name { get; }

        /// <summary>
        /// Gets or sets the name on the UI.
        /// </summary>
        /// <value>The name on the UI.</value>
        string UIName { get; }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        IAcpFeatureSection Parent { get; set; }

        /// <summary>
        /// Delimited location of this field within the codeplug tree.
        /// </summary>
        string Path { get; }

        Type DataType { get; }

        /// <summary>
        /// Sets the value from its string form; ParseDefaultValueFrom sets the default from its
        /// string form.
        /// </summary>
        void ParseValueFrom(string value);
        void ParseDefaultValueFrom(string value);

        bool CustomViewVisibility { get; set; }

        /// <summary>
        /// The view level at which this field is shown.
        /// </summary>
        DifferentiatedUserViewType DifferentiatedUserView { get; set; }
        int DataTransferOrder { get; set; }
        bool BlockDataTransfer { get; }
        bool Protected { get; set; }
        void ResetToDefaultWithUndo();
        int FieldId { get; set; }
        /// <summary>
        /// When set, the field is left out of comparisons.
        /// </summary>
        bool IgnoreOnCompare { get; set; }
        IAcpFeatureNode ParentNode { get; }
        /// <summary>
        /// Cached diff flag, set and cleared by Utility.Compare.
        /// </summary>
        bool _HasDiffs { get; set; }
        bool KeyNameField { get; set; }
        bool HiddenStatic { get; }
    }
}
