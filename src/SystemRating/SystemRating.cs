namespace SystemRating {
	// Values of rating must be increment by one, since we use it in our IndexOf method.
	//The rating that the device gets
    public enum Rating {
	    /// <summary>
	    /// Starts at 1, not 0, and each value steps by one, so a rating minus one gives a
	    /// zero-based index; RECOMMENDED maps to 3. Values start at 1 so each field in the rating
	    /// id is a nonzero digit.
	    /// </summary>
	    BELOW_MIN = 0x1,
        MAYBE_MIN = 0x2,
        MEETS_MIN = 0x3,
        RECOMMENDED = 0x4
    }
	/// <summary>
	/// Unknown is last, so a default value means Mhz.
	/// </summary>
	public enum CpuFreqUnit {
		Mhz,
		Ghz,
		Unknown
	}
}
