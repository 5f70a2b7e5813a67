/*
 * Checks that RestUtils.GetErrorMessageFromApiException returns the exception's message when no
 * body is given. When the body is JSON, it returns the body's "message" value instead.
 */
using IO.Swagger.Client;
using NUnit.Framework;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.UnitTests;

[TestFixture]
public class RestUtilsTests
{
    [Test]
    public void TestGetErrorMessageFromApiException()
    {
        Assert.AreEqual("forbidden", RestUtils.GetErrorMessageFromApiException(new ApiException(401, "forbidden")));
        Assert.AreEqual("test", RestUtils.GetErrorMessageFromApiException(new ApiException(401, "forbidden", "{\"message\":\"test\"}")));
    }
}
