/*
 * Code-behind for a message about an IP address and gateway mismatch, whose constructor fills in
 * the IP and gateway fields.
 */
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    public partial class IPSubNetMismatchMessage:UserControl
    {
        public IPSubNetMismatchMessage(string fileName,bool gatewayInMC_CONFIG,IPAddress ipIP,IPAddress ipGateway){
            InitializeComponent();
            // Names the file to edit when the gateway comes from it, otherwise points to the
            // controller IP settings.
            __Epilogue.Text=gatewayInMC_CONFIG?string.Format(StringTable.StrAdjustTheValueByEitingX,fileName):StringTable.StrAdjustTheValueByEitingControllerIPSettings;
            __IP.Text=ipIP.ToString();
            __Gateway.Text=ipGateway.ToString();
        }
    }
}
