namespace DRASATIX.WPF.Tools.Communication
{
    using System;

    /// <summary>
    /// expected response of type string is always valid in case both strings are equal
    /// </summary>
    public class ExpectedResponseString : IExpectedResponse
    {
        /// <summary>
        /// expected response
        /// </summary>
        public string ExpectedResponse
        {
            get;
            private set;
        }

        /// <summary>
        /// returns if the test response is valid
        /// </summary>
        /// <param name="response">test response</param>
        /// <returns>true if test response is OK, else false</returns>
        public bool IsValid(string response)
        {
            // The comparison is ordinal and case-sensitive, so extra whitespace or a line ending
            // in the reply makes it invalid. A null reply never matches, even if the expected text
            // is null.
            return (response != null) && (response == this.ExpectedResponse);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpectedResponseString"/> class.
        /// </summary>
        /// <param name="expectedResponse">expected response</param>
        public ExpectedResponseString(string expectedResponse)
        {
            this.ExpectedResponse = expectedResponse;
        }
    }

    /// <summary>
    /// expected response of type int is always valid in case both ints are equal
    /// </summary>
    public class ExpectedResponseInt : IExpectedResponse
    {
        /// <summary>
        /// expected response
        /// </summary>
        public int ExpectedResponse
        {
            get;
            private set;
        }

        /// <summary>
        /// returns if the test response is valid
        /// </summary>
        /// <param name="response">test response</param>
        /// <returns>true if test response is OK, else false</returns>
        public bool IsValid(string response)
        {
            bool isValid = false;
            int intTestResult;

            if (response != null)
            {
                // Leading or trailing spaces are accepted, but a decimal reply like "5.0" or a
                // value outside the int range fails to parse and counts as invalid.
                if (int.TryParse(response, out intTestResult) == true)
                {
                    isValid = intTestResult == this.ExpectedResponse;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpectedResponseInt"/> class.
        /// </summary>
        /// <param name="expectedResponse">expected response</param>
        public ExpectedResponseInt(int expectedResponse)
        {
            this.ExpectedResponse = expectedResponse;
        }
    }

    /// <summary>
    /// expected response of type double is always valid in case it is in the given boundaries
    /// </summary>
    public class ExpectedResponseDouble : IExpectedResponse
    {
        /// <summary>
        /// expected response
        /// </summary>
        public double ExpectedResponse
        {
            get;
            private set;
        }

        /// <summary>
        /// precision to evaluate the tests as succesfull
        /// </summary>
        public double Precision
        {
            get;
            private set;
        }

        /// <summary>
        /// precision mode
        /// </summary>
        public PrecisionModeE PrecisionMode
        {
            get;
            private set;
        }

        /// <summary>
        /// returns if the test response is valid
        /// </summary>
        /// <param name="response">test response</param>
        /// <returns>true if test response is OK, else false</returns>
        public bool IsValid(string response)
        {
            bool isValid = false;
            double doubleTestResult;

            if (response != null)
            {
                // Parsing always uses en-US, so a comma-decimal reply such as "1,5" is read with
                // the comma as a thousands separator. NumberStyles.Any also accepts currency
                // symbols, surrounding spaces and parentheses.
                if (Double.TryParse(response, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), out doubleTestResult) == true)
                {
                    if (this.PrecisionMode == PrecisionModeE.PrecisionOfExpected)
                    {
                        // Relative tolerance is 1e-5 of the expected value, so expecting 2000
                        // accepts 1999.98 to 2000.02. The result overwrites Precision, so the
                        // property shows the tolerance of the last check.
                        this.Precision = Math.Abs(this.ExpectedResponse * 0.00001);
                    }
                    else if (this.PrecisionMode == PrecisionModeE.PrecisionOfTest)
                    {
                        // Here the tolerance scales with the parsed reply instead, so a reply of
                        // 500 gets 0.005 whatever the expected value is.
                        this.Precision = Math.Abs(doubleTestResult * 0.00001);
                    }

                    // With a fixed or computed tolerance of 0, or an expected value of 0 in the
                    // relative modes, only an exact match passes. A NaN on either side always
                    // fails the comparison.
                    isValid = Math.Abs(doubleTestResult - this.ExpectedResponse) <= this.Precision;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpectedResponseDouble"/> class.
        /// </summary>
        /// <param name="expectedResponse">expected response</param>
        /// <param name="precision">precision to evaluate the tests as succesfull</param>
        public ExpectedResponseDouble(double expectedResponse, double precision)
        {
            this.ExpectedResponse = expectedResponse;
            this.Precision = precision;
            this.PrecisionMode = PrecisionModeE.FixPrecision;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpectedResponseDouble"/> class.
        /// </summary>
        /// <param name="expectedResponse">expected response</param>
        /// <param name="precisionMode">precision mode</param>
        public ExpectedResponseDouble(double expectedResponse, PrecisionModeE precisionMode)
        {
            this.ExpectedResponse = expectedResponse;
            // Precision keeps its default of 0 until the first parsed reply in a relative mode
            // sets it.
            this.PrecisionMode = precisionMode;
        }
    }
}
