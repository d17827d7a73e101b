/*
 * Checks the versions, errors and thread classes of the wrapper namespace: the reported wrapper
 * and API versions, the message for a known error code, and how a failed lookup sets and clears
 * the current thread's last error message.
 */
using System;
using com.calsabex.era.api.wrapper;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The ERA 5 classes kept in EraApiWrapper, on the eraapi stand-in
    /// </summary>
    public class EraApiTests
    {
        [Fact]
        public void Versions()
        {
            Assert.Equal(typeof(versions).Assembly.GetName().Version, versions.GetWrapperVersion());
            Assert.Equal(new Version(1, 0, 1), versions.GetApiVersion());
        }

        [Fact]
        public void ErrorsAndThread()
        {
            Assert.Equal("The operation completed successfully", errors.GetErrorMessage(errors.ErrorCodes.ERAERROR_SUCCESS));

            // An unknown code throws, and the thread's last error message then includes that code;
            // ThreadDataCleanup resets it to an empty string.
            Assert.Equal("Unknown error code", Assert.Throws<Exception>(() => errors.GetErrorMessage(12345)).Message);
            Assert.Equal("Unknown error code: 12345", errors.GetCurrentThreadLastErrorMessage());
            thread.ThreadDataCleanup();
            Assert.Equal("", errors.GetCurrentThreadLastErrorMessage());
        }
    }
}
