/*
 * Checks the drive parameter service against a Drive that serves parameters over HTTP. Values are
 * set by parameter number and read back, enum values come back as their English text, and names
 * are looked up in request order with unknown numbers marked invalid.
 */
using System.Collections.Generic;
using System.Net;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using Seldelio.Stubs.Drive;
using Xunit;

namespace Seldelio.Tests.Archive
{
    public class DriveParameterServiceTests
    {
        [Fact]
        public void ParametersAreReadAndWrittenThroughTheDrivesWebServer()
        {
            using (var drive = new Drive("127.0.0.1", 8080))
            {
                drive.Parameters[1165] = new DriveParameter { Name = "Trigger Mode", Type = "ENUM", Enums = new Dictionary<string, string> { { "0", "Scroll" }, { "2", "Trigger" } }, Value = "0" };
                drive.Parameters[1167] = new DriveParameter { Name = "Trigger Level", Type = "REAL", Units = "%", Value = "0.0" };
                drive.Start();
                var service = (IDriveParameterService3)new ProjectArchiveSvcFactory().CreateDriveParameterService();

                // Enum value 2 maps to "Trigger" in this parameter's enum table, which is what the
                // read below returns.
                service.SetParameterValue(IPAddress.Loopback, 1165, "2");
                service.SetParameterValue(IPAddress.Loopback, 1167, "12.5");

                Assert.Equal("Trigger", service.GetEnumParameterValueInfoInEnglish(IPAddress.Loopback, 1165).Value);
                Assert.Equal("12.5", service.GetParameterValueInfo(IPAddress.Loopback, 1167).Value);
                // Number 9999 is not on the drive, so its entry reads Invalid Parameter with
                // ValidTag false, while the order of the request is kept.
                var names = service.GetParameterNameInfos(IPAddress.Loopback, new List<long> { 1167, 9999, 1165 }).ParameterList;
                Assert.Equal(new[] { "Trigger Level", "Invalid Parameter", "Trigger Mode" }, names.ConvertAll(n => n.Name));
                Assert.Equal("%", names[0].Units);
                Assert.False(names[1].ValidTag);
                Assert.Equal("1165", service.GetDriveMenus(IPAddress.Loopback).SelectSingleNode("//parameter[@name='Trigger Mode']/@pno").Value);
            }
        }
    }
}
