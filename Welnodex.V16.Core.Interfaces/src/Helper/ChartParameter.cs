/*
 * Two parameter holders, each wrapping a public dictionary keyed by an enum: ChartParameter uses
 * ChartParameterType and ChartParameters uses ParameterType.
 */
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Helper
{
    public class ChartParameter
    {
        #region Public Constructors

        public ChartParameter()
        {
            Data = new Dictionary<ChartParameterType, object>();
        }
        #endregion Public Constructors

        #region Public Properties

        public Dictionary<ChartParameterType, object> Data { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Forwards to Dictionary.Add, so adding a key that is already present throws
        /// ArgumentException rather than overwriting the stored value.
        /// </summary>
        public void Add(ChartParameterType key, object value)
        {
            Data.Add(key, value);
        }

        #endregion Public Methods
    }

    public class ChartParameters
    {
        #region Public Constructors

        public ChartParameters()
        {
            Data = new Dictionary<ParameterType, object>();
        }
        #endregion Public Constructors

        #region Public Properties

        public Dictionary<ParameterType, object> Data { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Same rule as ChartParameter.Add; to replace a value, assign through Data[key] instead.
        /// </summary>
        public void Add(ParameterType key, object value)
        {
            Data.Add(key, value);
        }

        #endregion Public Methods
    }
}
