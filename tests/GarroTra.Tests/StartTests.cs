using System;
using System.IO;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using Xunit;

namespace GarroTra.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            Started.Ensure();
        }

        [Fact]
        public void StartCreatesTheFoldersAndLogsAtTheConfiguredLevel()
        {
            Assert.True(Directory.Exists(ConstantValues.AppDataConfig));
            Assert.True(Directory.Exists(ConstantValues.AppDataTemp));
            var kept = Guid.NewGuid().ToString();
            var dropped = Guid.NewGuid().ToString();
            new Log("StartTests").I("kept {0}", kept);
            LogConfigure.Init(ConstantValues.AppDataLog, LogOutputTypes.FileAndDebugView, LogLevels.W);
            new Log("StartTests").I("dropped {0}", dropped);
            LogConfigure.Init(ConstantValues.AppDataLog, LogOutputTypes.FileAndDebugView, LogLevels.I);

            var text = Started.ReadShared(Path.Combine(ConstantValues.AppDataLog, "Main.log"));
            Assert.Contains("|I|Program|start", text);
            Assert.Contains("|I|StartTests|kept " + kept, text);
            Assert.DoesNotContain(dropped, text);
        }

        [Fact]
        public void TargetBodyRoundTripsThroughProtobufWithTheIdInJavaOrder()
        {
            var id = Guid.NewGuid();
            var body = new ToTargetBodyInfo { id = id.ToJavaGUIDFormat(), type = BodyTypes.ScreenMirrorBegin, content = new byte[] { 1, 2, 3 } };

            var read = GoogleProtoBufHelper.SerializeToByte(body).DeserializeFromByte<ToTargetBodyInfo>();

            Assert.Equal(id, read.ID);
            Assert.Equal(BodyTypes.ScreenMirrorBegin, read.type);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.content);
            Assert.Equal(id.ToString("N").Substring(0, 2), read.id[0].ToString("x2"));
        }
    }
}
