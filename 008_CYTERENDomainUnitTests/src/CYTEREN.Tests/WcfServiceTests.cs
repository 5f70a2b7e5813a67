using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreWCF;
using Moq;
using NUnit.Framework;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Services;
using CYTEREN.Domain.WCF.Wcf;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class WcfServiceTests
    {
        [Test]
        public async Task CallListRequestThroughTheContractReachesTheApiAndItsAnswerTheAddIn()
        {
            var connectionApi = new Mock<ConnectionApi>();
            connectionApi.Setup(api => api.RequestCallProtocolAsync(5, true, false, "request-1", false)).Returns(() =>
            {
                connectionApi.Object.EventQueue.Enqueue(new UccRedialListChangedEvent(new List<UccCallListEntry>(), "request-1", false));
                return Task.CompletedTask;
            });
            var answer = new TaskCompletionSource<UccEventBase>(TaskCreationOptions.RunContinuationsAsynchronously);
            var addIn = new Mock<IEventCallback>();
            addIn.Setup(callback => callback.OnUccEvent(It.IsAny<UccEventBase>())).Callback<UccEventBase>(uccEvent => answer.TrySetResult(uccEvent));
            var wcfService = new WcfService();
            wcfService.StartWcfService(connectionApi.Object);

            OperationContext.Current = new OperationContext(addIn.Object);
            ((IConnectionApi)connectionApi.Object).RegisterCallback((int)UccEventTypeFilter.UccListEvents);
            await ((ICallListApi)connectionApi.Object).RequestCallProtocolAsync(5, true, false, "request-1", false);
            var redialList = await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
            wcfService.StopWcfService();

            Assert.AreEqual("request-1", ((UccRedialListChangedEvent)redialList).RequestId);
        }
    }
}
