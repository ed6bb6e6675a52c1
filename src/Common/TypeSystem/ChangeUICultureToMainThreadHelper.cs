using System;
using System.Globalization;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Helper class for temporarily changing thread ui culture to the main thread UI culture.
    /// </summary>
    public class ChangeUICultureToMainThreadHelper : IDisposable
    {
        #region Data Memebers

        /// <summary>
        /// The previous thread ui culture.
        /// </summary>
        private CultureInfo previousCulture = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public ChangeUICultureToMainThreadHelper()
        {
            // Use in a using block so the culture is restored even if the body throws. Nested
            // helpers must be disposed in reverse order, since each restores only what it
            // captured. Disposing the outer one first ends with the culture the outer helper set,
            // not the original.
            this.previousCulture = Utility.SetThreadUICultureToMainThreadCulture();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes of the resources (other than memory), used by this class.
        /// </summary>
        public void Dispose()
        {
            // Restores the value captured by the constructor, whatever culture was in place at
            // that time.
            Utility.SetThreadUICultureToCulture(this.previousCulture);
        }

        #endregion
    }

    /// <summary>
    /// Helper class for temporarily changing thread ui culture to the invariant culture.
    /// </summary>
    public class ChangeUICultureToInvariantHelper : IDisposable
    {
        #region Data Memebers

        /// <summary>
        /// The previous thread ui culture.
        /// </summary>
        private CultureInfo previousCulture = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public ChangeUICultureToInvariantHelper()
        {
            // The invariant culture stays in effect for this thread's UI culture until Dispose,
            // independent of the user's locale.
            this.previousCulture = Utility.SetThreadUICultureToCulture(CultureInfo.InvariantCulture);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes of the resources (other than memory), used by this class.
        /// </summary>
        public void Dispose()
        {
            Utility.SetThreadUICultureToCulture(this.previousCulture);
        }

        #endregion
    }

    /// <summary>
    /// Helper class for temporarily changing thread culture to the main thread culture.
    /// </summary>
    public class ChangeCultureToMainThreadHelper : IDisposable
    {
        #region Data Memebers

        /// <summary>
        /// The previous thread culture.
        /// </summary>
        private CultureInfo previousCulture = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public ChangeCultureToMainThreadHelper()
        {
            // Same pattern as the UI-culture helpers, applied through the thread-culture calls of
            // Utility.
            this.previousCulture = Utility.SetThreadCultureToMainThreadCulture();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes of the resources (other than memory), used by this class.
        /// </summary>
        public void Dispose()
        {
            Utility.SetThreadCultureToCulture(this.previousCulture);
        }

        #endregion
    }

    /// <summary>
    /// Helper class for temporarily changing thread culture to the invariant culture.
    /// </summary>
    public class ChangeCultureToInvariantHelper : IDisposable
    {
        #region Data Memebers

        /// <summary>
        /// The previous thread culture.
        /// </summary>
        private CultureInfo previousCulture = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public ChangeCultureToInvariantHelper()
        {
            // Captures the previous culture before switching to the invariant one, so Dispose can
            // put it back.
            this.previousCulture = Utility.SetThreadCultureToCulture(CultureInfo.InvariantCulture);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes of the resources (other than memory), used by this class.
        /// </summary>
        public void Dispose()
        {
            Utility.SetThreadCultureToCulture(this.previousCulture);
        }

        #endregion
    }
}
