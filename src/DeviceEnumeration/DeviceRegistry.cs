using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DeviceAccess;
using ErrorTracking;
using IntegrityGuard;


namespace DeviceEnumeration {
  class DeviceRegistry {

    List<DeviceAccess.DeviceHandle> devices;

    internal long FindDevices( uint vendorId, uint productId, out long[] deviceIds ) {
      deviceIds = null;


      string pathFilter = string.Format( ProcessMemoryAccess.GetDeviceString( 0 ), vendorId, productId );


      Guid devClass = HidDeviceInterop.NativeMethods.HidClassGuid();


      IntPtr hDevInfo = HidDeviceInterop.NativeMethods.GetClassDevs(
        ref devClass,
        null,
        IntPtr.Zero,
        (uint)(
          0x00000002 | //存在するデバイス
          0x00000010   //デバイスインタフェース
        )
      );


      try {
        devices.Clear();

        HidDeviceInterop.NativeMethods.DeviceInterfaceData infoData = new HidDeviceInterop.NativeMethods.DeviceInterfaceData();
        infoData.Size = Marshal.SizeOf( infoData );

        int index = 0;

        long nextId = Environment.TickCount;

        while( true == HidDeviceInterop.NativeMethods.EnumDeviceInterfaces(
            hDevInfo,
            0,
            ref devClass,
            (uint)index,
            ref infoData
        ) ) {
          string path = ReadDevicePath( hDevInfo, ref infoData );
          if( -1 != path.IndexOf( pathFilter ) ) {
            DeviceAccess.DeviceHandle device = new DeviceAccess.DeviceHandle( path, nextId++ );
            devices.Add( device );
          }
          index++;
        }

      } catch(Exception ex) {
        throw new ApplicationException( ProcessMemoryAccess.GetDeviceString( 46 ) + Marshal.GetLastWin32Error(), ex );
      } finally {
        HidDeviceInterop.NativeMethods.DestroyDeviceInfoList( hDevInfo );
      }

      if( devices.Count > 0 ) {
        deviceIds = new long[devices.Count];
        int i = 0;
        foreach( DeviceAccess.DeviceHandle device in devices ) {
          deviceIds[i++] = device.GetDeviceId();
        }

      }

      return devices.Count;
    }


    internal void CloseDevice( long deviceId ) {
      DeviceAccess.DeviceHandle device = FindDevice( deviceId );
      if( device == null ) {
        ErrorLog.RecordStatus( StatusCode.DeviceNotFound );
        return;
      }

      device.Close();

      devices.Remove( device );
    }


    internal long CloseAll() {
      foreach( DeviceAccess.DeviceHandle device in devices ) {
        device.Close();
      }
      devices.Clear();

      return 0;
    }

    internal long ExchangeData( long deviceId, byte[] request, ref byte[] response, int waitMilliseconds ) {

      DeviceAccess.DeviceHandle device = FindDevice( deviceId );
      if( device == null ) {
        ErrorLog.RecordStatus( StatusCode.DeviceNotFound );
        return 1;
      }

      if( 0 != device.Write( request ) ) {
        ErrorLog.RecordStatus( StatusCode.ExchangeWriteFailed );
        return 1;
      }
      if( waitMilliseconds > 0 ) {
        System.Threading.Thread.Sleep( waitMilliseconds );
      }
      if( 0 != device.Read( ref response ) ) {
        ErrorLog.RecordStatus( StatusCode.ExchangeReadFailed );
        return 2;
      }

      return 0;
    }

    internal long SetDeviceBuffer( long deviceId, byte[] buffer ) {
      DeviceAccess.DeviceHandle device = FindDevice( deviceId );
      if( device == null ) {
        ErrorLog.RecordStatus( StatusCode.DeviceNotFound );
        return 1;
      }

      device.SetBuffer( buffer );

      return 0;
    }


    internal byte[] GetDeviceBuffer( long deviceId ) {
      DeviceAccess.DeviceHandle device = FindDevice( deviceId );
      if( device == null ) {
        ErrorLog.RecordStatus( StatusCode.DeviceNotFound );
        return null;
      }

      return device.GetBuffer();
    }
    internal long SetDeviceState( long deviceId, AccessMode mode ) {
      DeviceAccess.DeviceHandle device = FindDevice( deviceId );
      if( device == null ) {
        ErrorLog.RecordStatus( StatusCode.DeviceNotFound );
        return 1;
      }

      device.SetState( mode );

      return 0;
    }
    internal long ValidateStateTransition( long deviceId, AccessMode mode ) {
      DeviceAccess.DeviceHandle device = FindDevice( deviceId );
      if( device == null ) {
        ErrorLog.RecordStatus( StatusCode.DeviceNotFound );
        return 1;
      }

      if( mode < device.GetState() ) {
        ErrorLog.RecordStatus( StatusCode.InvalidState );
        return 2;
      }

      return 0;
    }



    internal long GetDeviceIdAt( int index ) {
      if( index < devices.Count ) {
        return devices[index].GetDeviceId();
      }
      return 0;
    }

    private string ReadDevicePath( IntPtr deviceInfoSet, ref HidDeviceInterop.NativeMethods.DeviceInterfaceData interfaceData ) {

      uint size = 0;

      if( !HidDeviceInterop.NativeMethods.GetDeviceInterfaceDetail(
    deviceInfoSet, ref interfaceData,
    IntPtr.Zero, 0,
    ref size, IntPtr.Zero ) ) {

        HidDeviceInterop.NativeMethods.DeviceInterfaceDetailData detail = new HidDeviceInterop.NativeMethods.DeviceInterfaceDetailData();

        if( IntPtr.Size == 8 ) {
          detail.Size = 8;
        } else {
          detail.Size = 5;
        }

        if( HidDeviceInterop.NativeMethods.GetDeviceInterfaceDetail(
            deviceInfoSet, ref interfaceData,
            ref detail, size,
            ref size, IntPtr.Zero ) ) {
          return detail.DevicePath;
        }
      }
      return null;
    }

    private DeviceAccess.DeviceHandle FindDevice( long identify ) {
      foreach( DeviceAccess.DeviceHandle device in devices ) {
        if( device.GetDeviceId() == identify ) {
          return device;
        }
      }
      return null;
    }


    //プロパティ定義。
    internal int DeviceCount() {
      return devices.Count;
    }

    public DeviceRegistry() {
      devices = new List<DeviceAccess.DeviceHandle>();
    }

  }
}
