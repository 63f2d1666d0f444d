/*
 * Named option values used across the models for orientation, map role, display settings and
 * variant kinds.
 */
namespace Models
{
    #region Enumerators
    /// <summary>
    /// Starts at 1, so a default Orientation value of 0 matches no named member; MapType does the
    /// same.
    /// </summary>
    public enum Orientation
    {
        Forward = 1,
        Reverse = 2
    }

    public enum MapType
    {
        Anchor = 1,
        Query = 2
    }

    public enum QueryReferenceType
    {
        Query = 0,
        Reference = 1
    }

    /// <summary>
    /// Several switches give their first member the value 0, so an unset field of ComputeJsons,
    /// StretchMatches, StretchMatchgroups or ReloadXmap1 reads as True or On.
    /// </summary>
    public enum ComputeJsons
    {
        True = 0,
        False = 1
    }

    public enum StretchMatches
    {
        On = 0,
        Off = 1
    }

    public enum StretchMatchgroups
    {
        On = 0,
        Off = 1
    }

    public enum LabelType
    {
        UnMatched = 0,
        Matched = 1

    }

    public enum MoleculeAlignment
    {
        Pack = 0,
        Left = 1,
        Right = 2
    }

    public enum ReloadXmap1
    {
        True = 0,
        False = 1
    }
    
    public enum MoleculeDisplay
    {
        All = 0,
        Match = 1,
        Unmatch = 2
    }


    public enum MultiTrackLayout
    {
        AnchorQueryMolecules = 0,
        AnchorQueryAnchor = 1,
        QueryAnchorQuery = 2

    }

    public enum StructVariantType
    {
        All = 0,
        Insertion = 1,
        Deletion = 2,
        Inversion = 3,
        Duplication = 4,
        Amplification = 5,
        Translocation = 6
    }

    public enum AssemblyVariantType
    {
        All = 0,
        Gap = 1,
        FalseNegative = 2,
        FalsePositive = 3
    }

    public enum SVType
    {
        Insertion = 0,
        Deletion = 1,
        Inversion = 2
    }

    #endregion

}
