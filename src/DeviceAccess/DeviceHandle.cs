using System;
using ErrorTracking;


namespace DeviceAccess {
  class DeviceHandle : IDisposable {
    uint inputReportLength;
    uint outputReportLength;
    uint featureReportLength;

    long referenceCount = 0;
    IntPtr handle = IntPtr.Zero;

    string devicePath = null;
    long deviceId = 0;
    AccessMode state = AccessMode.Closed;

    byte[] buffer = null;

    #region IDisposable Support
    public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);

        }
    protected virtual void Dispose(bool disposing) {
      try {
        Close();
      } catch(Exception) {
      }

    }
    #endregion


    internal DeviceHandle(string devicePath, long deviceId) {
      handle = HidDeviceInterop.NativeMethods.InvalidHandle;
      buffer = new byte[4] { 0, 0, 0, 0 };

      this.devicePath = devicePath;
      this.deviceId = deviceId;

      return;
    }



    internal long AddReference() {
      referenceCount++;
      return referenceCount;
    }
    internal long ReleaseReference() {
      referenceCount--;
      if( referenceCount < 0 ) { referenceCount = 0; }
      return referenceCount;
    }



    internal long Open() {
      handle = HidDeviceInterop.NativeMethods.CreateFile(
        devicePath,
        0x80000000 | 0x40000000, //アクセス：読込／書込
        0x00000001 | 0x00000002, //共有：読込／書込
        IntPtr.Zero,
        3, //開ける
        0, //標準
        IntPtr.Zero
      );

      if( handle == HidDeviceInterop.NativeMethods.InvalidHandle ) {
        state = AccessMode.Closed;
        ErrorLog.RecordStatus( StatusCode.OpenFailed );
        return 1;
      }


      IntPtr ptr;

      if( !HidDeviceInterop.NativeMethods.GetPreparsedData( handle, out ptr ) ) {
        return 2;
      }

      try {

        HidDeviceInterop.NativeMethods.HidCapabilities capabilities;
        HidDeviceInterop.NativeMethods.GetCaps( ptr, out capabilities );

        inputReportLength = (uint)capabilities.InputReportByteLength;
        outputReportLength = (uint)capabilities.OutputReportByteLength;
        featureReportLength = (uint)capabilities.FeatureReportByteLength;

      } catch(Exception) {
        return 3;
      } finally {
        HidDeviceInterop.NativeMethods.FreePreparsedData( ref ptr );
      }


      state = AccessMode.Opened;
      ErrorLog.RecordStatus( StatusCode.Success );

      return 0;
    }





    internal long Close() {
      if( handle != HidDeviceInterop.NativeMethods.InvalidHandle ) {
        HidDeviceInterop.NativeMethods.CloseHandle( handle );
      }
      return 0;
    }




    internal long Read( ref byte[] data ) {
      if( 0 != EnsureOpen() ) {
        ErrorLog.RecordStatus( StatusCode.ReadOpenFailed );
        return 1;
      }


      int rc;
      byte[] report = new byte[256];

      for( int i = 0; i < 256; i++ ) {
        report[i] = 0;
      }

      rc = HidDeviceInterop.NativeMethods.GetFeature( handle, report, FeatureReportLength() );

      if( rc == HidDeviceInterop.NativeMethods.TransferFailed ) {
        ErrorLog.RecordStatus( StatusCode.ReadFailed );
        return 2;
      }

      for( int i = 0; i < ( FeatureReportLength() - 1 ); i++ ) {
        data[i] = report[i + 1];
      }
      Array.Resize( ref data, (int)FeatureReportLength() - 1 );

      ErrorLog.RecordStatus( StatusCode.Success );
      return 0;
    }




    internal long Write( byte[] data ) {
      if( 0 != EnsureOpen() ) {
        ErrorLog.RecordStatus( StatusCode.WriteOpenFailed );
        return 1;
      }

      int rc;
      byte[] report = new byte[256];

      for( int i = 0; i < 256; i++ ) {
        report[i] = 0;
      }

      report[0] = 0;

      for( int i = 0; i < ( FeatureReportLength() - 1 ); i++ ) {
        report[i + 1] = data[i];
      }

      rc = HidDeviceInterop.NativeMethods.SetFeature( handle, report, FeatureReportLength() );

      if( rc == HidDeviceInterop.NativeMethods.TransferFailed ) {
        ErrorLog.RecordStatus( StatusCode.WriteFailed );
        return 2;
      }

      ErrorLog.RecordStatus( StatusCode.Success );
      return 0;
    }


    internal void SetBuffer( byte[] buffer ) {
      Array.Copy( buffer, this.buffer, this.buffer.Length );
    }

    private bool IsOpen() {
      return handle != HidDeviceInterop.NativeMethods.InvalidHandle;
    }

    private long EnsureOpen() {
      if( ( IsOpen() == false ) &&
            ( 0 != Open() ) ) {
        return 1;
      }
      return 0;
    }



    //プロパティ定義。
    internal uint OutputReportLength() {
      return outputReportLength;
    }
    internal uint InputReportLength() {
      return inputReportLength;
    }
    internal uint FeatureReportLength() {
      return featureReportLength;
    }
    internal string GetDevicePath() {
      return devicePath;
    }
    internal void SetDevicePath( string value ) {
      devicePath = value;
    }
    internal long GetDeviceId() {
      return deviceId;
    }
    internal byte[] GetBuffer() {
      return buffer;
    }
    internal AccessMode GetState() {
      return state;
    }
    internal void SetState( AccessMode value ) {
      state = value;
    }

  }
}
