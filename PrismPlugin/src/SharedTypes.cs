namespace PrismPlugin
{
    /// <summary>
    /// Values are explicit, so their position in the list does not matter. 0 means no status yet.
    /// </summary>
    public enum DOB_VALUE_STATUSS : int        // status of the value or sample, give indication of the correctness of the value or sample.
    {
        DOB_VALUE_NONE		  = 0,    // no status is possible yet
        DOB_VALUE_VALID		  = 1,    // the value/sample is valid 
        DOB_VALUE_INACCURATE  = 2,    // a non critical error occurred when the value/sample was made, the value/sample is made during a trigger point equal 1.599999 or 
                                      // 2.99999, or a replace value is installed for a none existing value/sample
        DOB_VALUE_SUSPECTED   = 3,    // the value is a possible good result, but the value can be not correct due to a detected error
        DOB_VALUE_FROZEN      = 4,    // the value/sample is frozen to a previous excisting value
        DOB_VALUE_UNDETERMINED= 5,    // the value cannot be determined, the replace value is installed  by the acquistition software (AQ-software), memory write error, missing sample,
        DOB_VALUE_POS_OVERLOAD= 6,    // the new sample value is in fact a positive overload 
        DOB_VALUE_NEG_OVERLOAD= 7,    // the new sample value is in fact a negative overload 
    }

    /// <summary>
    /// There is no zero member, so default(DOB_TR) matches no named value.
    /// </summary>
    public enum DOB_TR : int
    {
        DOB_TR_NORMAL  = 1,
        DOB_TR_MINMAX  = 2,
    }

    /// <summary>
    /// There is no zero member here either. The pair types start at 7.
    /// </summary>
    public enum DOB_TR_ : int
    {
        DOB_TR_INT8                 = 1,
        DOB_TR_UINT8                = 2,
        DOB_TR_INT16                = 3,
        DOB_TR_UINT16               = 4,
        DOB_TR_INT32                = 5,
        DOB_TR_UINT32               = 6,
        DOB_TR_INT8_SAMPLE_PAIR     = 7,   // min-max sample
        DOB_TR_UINT8_SAMPLE_PAIR    = 8,
        DOB_TR_INT16_SAMPLE_PAIR    = 9,
        DOB_TR_UINT16_SAMPLE_PAIR   = 10,
    }
}
