using System;
using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Serializers;
using Xunit;

namespace Dorsavo.Tests.CarSteward
{
    /// <summary>The ledger's car-use editor keeps a picked return photo in the record's Tag, and the
    /// save sends the record to the server.</summary>
    public class LedgerRecordSaveTests
    {
        class Sent : Exception { }

        [Fact]
        public void SavedRecordLeavesThePickedPhotoOnTheClient()
        {
            var table = new TelleraDataTable("ECS_CAR_USE");
            table.Columns.Add("USE_ID", typeof(long));
            table.Columns.Add("END_PIC_PATH", typeof(string));
            table.Rows.Add(12L, "Files/end.jpg");
            DynamicData record = DynamicBuilder.ToDynamicEntity<DynamicData>(table.Rows[0]);
            var photo = new TagImgInfo { HasSelected = true, ImgContent = new byte[] { 1, 2, 3 } };
            record.Tag = photo;

            // The connector announces each call with its arguments before it writes them.
            object[] arguments = null;
            Action<ServiceEventArgs> stop = args =>
            {
                if (args.MethodName != "SaveTableRecord") return;
                arguments = (object[])args.MethodParams;
                throw new Sent();
            };
            ConnectorBase.ConnectBeging += stop;
            try
            {
                Assert.Throws<Sent>(() => ECS_StandingBook_Service.SaveTableRecord(record, (int)ECS_StandingBook_Service.CarSaveType.RecvCar));
            }
            finally
            {
                ConnectorBase.ConnectBeging -= stop;
            }

            // The request as the connector writes it, read back as the server reads it.
            var request = new List<object> { "", "ECS_StandingBook_Service", "SaveTableRecord", new string[0], arguments };
            var read = (List<object>)StoreBase.FromBytes(StoreBase.ToBytes(request, false));
            var sent = (DynamicData)((object[])read[4])[0];
            Assert.Null(sent.Tag);
            Assert.Equal("Files/end.jpg", sent["END_PIC_PATH"]);
            Assert.Equal("ECS_CAR_USE", sent.TableName);
            Assert.Same(photo, record.Tag);
        }
    }
}
