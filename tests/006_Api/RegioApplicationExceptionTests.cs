/*
 * Checks how the API exception builds its message and how backend exceptions are mapped onto it. A
 * reason with an entry in the string table gives that entry's text as the message. A reason
 * without an entry gives its name followed by the arguments, joined with ", ".
 * HandleBackendException always throws, and each kind of input it gets leads to a different
 * exception.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    public class RegioApplicationExceptionTests
    {
        [Fact]
        public void Message_ComesFromTheStringTable_OrNamesTheReasonAndArguments()
        {
            RegioApplicationException withText = new RegioApplicationException(ExceptionReason.ResourceNotLoaded);
            Assert.Equal(ExceptionReason.ResourceNotLoaded, withText.Reason);
            Assert.Equal(RegioApplication.StringTable.Get("Except_ResourceNotLoaded"), withText.Message);
            // Makes sure the lookup did not just hand back its key, which would also let the
            // equality above pass.
            Assert.NotEqual("Except_ResourceNotLoaded", withText.Message);

            RegioApplicationException withoutText = new RegioApplicationException(ExceptionReason.LayerKeyUndefined, "L1", 2);
            Assert.Equal("LayerKeyUndefined: L1, 2", withoutText.Message);
        }

        [Fact]
        public void HandleBackendException_TurnsBackendFailuresIntoApiExceptions()
        {
            ProjectFileException fileError = new ProjectFileException("a.rgx", ProjectFileExceptionReason.VersionTooHigh);
            // A project file error is turned into its matching reason and kept as the inner
            // exception.
            RegioApplicationException e = Assert.Throws<RegioApplicationException>(() => RegioApplication.HandleBackendException(fileError));
            Assert.Equal(ExceptionReason.ProjectFileVersionTooHigh, e.Reason);
            Assert.Same(fileError, e.InnerException);

            InvalidOperationException other = new InvalidOperationException("boom");
            // Any other exception becomes BackendException and keeps its own message.
            e = Assert.Throws<RegioApplicationException>(() => RegioApplication.HandleBackendException(other));
            Assert.Equal(ExceptionReason.BackendException, e.Reason);
            Assert.Equal("boom", e.Message);

            RegioApplicationException own = new RegioApplicationException(ExceptionReason.InvalidArgument);
            // An exception that is already an API exception is thrown again as the same instance,
            // not wrapped.
            Assert.Same(own, Assert.Throws<RegioApplicationException>(() => RegioApplication.HandleBackendException(own)));
        }
    }
}
