/*
 * Tracks tuners in a dictionary keyed by name and guarded by a reader-writer lock; each tuner
 * wraps a native device handle created from its device ID and tuner index. Detect runs the entry,
 * discovery, registry, DirectShow filter and cleanup steps in that order. DetectRegistry runs only
 * the entry, registry and cleanup steps. Disposing the list disposes every device, which destroys
 * its handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

namespace hdhomerun;

public unsafe class THDHomeRunDevice : IDisposable
{
	public string Name;

	public string Model;

	public string RegistryKey;

	public uint DeviceID;

	public uint TunerIndex;

	public bool Discovered;

	public bool BDARegistered;

	public bool RegRegistered;

	public hdhomerun_device_t* hd;

	public THDHomeRunDevice(string Name, uint DeviceID, uint TunerIndex)
	{
		this.Name = Name;
		this.DeviceID = DeviceID;
		this.TunerIndex = TunerIndex;
		RegistryKey = string.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\Bririfen\\HDHomeRun\\Tuners\\{0}", Name);
		Model = null;
		Discovered = false;
		BDARegistered = false;
		RegRegistered = false;
		hd = Module1.hdhomerun_device_create(DeviceID, 0u, TunerIndex, Module1.dbg);
	}

	private void DestroyDevice()
	{
		if (hd != null)
		{
			Module1.hdhomerun_device_destroy(hd);
		}
	}

	/// <summary>
	/// Reads the model from the device at most once, and only after it was discovered. Model stays
	/// null if the handle or the returned string is null.
	/// </summary>
	public void ResolveModel()
	{
		if (null == Model && Discovered)
		{
			if (hd != null)
			{
				sbyte* modelStr = Module1.hdhomerun_device_get_model_str(hd);
				if (modelStr != null)
				{
					Model = Module1.CStringToSystemString(modelStr);
				}
			}
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			DestroyDevice();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
public partial class THDHomeRunDeviceList : IDisposable
{
	protected ReaderWriterLock Lock;

	protected Dictionary<string, THDHomeRunDevice> DeviceList;

	protected ValueType DeviceEnum;

	protected ushort FFoundErrorCode;

	protected THDHomeRunDevice AddDevice(uint DeviceID, uint TunerIndex)
	{
		// Find(uint, uint) uses the same key format: the device ID as eight uppercase hex digits,
		// a dash, then the tuner index. So 0x1A2B with tuner 1 gives "00001A2B-1".
		string name = $"{DeviceID:X8}-{TunerIndex}";
		return AddDevice(name, DeviceID, TunerIndex);
	}

	public THDHomeRunDeviceList()
	{
		Lock = new ReaderWriterLock();
		DeviceList = new Dictionary<string, THDHomeRunDevice>();
		DeviceEnum = null;
		FFoundErrorCode = 0;
	}

	private void ReleaseResources()
	{
		foreach (THDHomeRunDevice device in DeviceList.Values)
		{
			device.Dispose();
		}
		DeviceList.Clear();
	}

	public ushort FoundErrorCode()
	{
		Lock.AcquireReaderLock(Timeout.Infinite);
		ushort foundErrorCode = FFoundErrorCode;
		Lock.ReleaseReaderLock();
		return foundErrorCode;
	}

	/// <summary>
	/// Takes the exclusive writer lock even for this read, and returns null when the name is
	/// absent.
	/// </summary>
	public THDHomeRunDevice Find(string Name)
	{
		THDHomeRunDevice value = null;
		Lock.AcquireWriterLock(Timeout.Infinite);
		DeviceList.TryGetValue(Name, out value);
		Lock.ReleaseWriterLock();
		return value;
	}

	public THDHomeRunDevice Find(uint DeviceID, uint TunerIndex)
	{
		THDHomeRunDevice value = null;
		string key = $"{DeviceID:X8}-{TunerIndex}";
		Lock.AcquireWriterLock(Timeout.Infinite);
		DeviceList.TryGetValue(key, out value);
		Lock.ReleaseWriterLock();
		return value;
	}

	/// <summary>
	/// Clears the enumeration state and releases the writer lock, which the calling thread must
	/// hold or ReaderWriterLock throws. IterateExceptionCleanup releases it only when held.
	/// </summary>
	public void IterateComplete()
	{
		DeviceEnum = null;
		Lock.ReleaseWriterLock();
	}

	public void IterateExceptionCleanup()
	{
		if (Lock.IsWriterLockHeld)
		{
			DeviceEnum = null;
			Lock.ReleaseWriterLock();
		}
	}

	public void Detect()
	{
		DetectExecuteEntry();
		DetectExecuteDiscover();
		DetectExecuteRegistry();
		DetectExecuteDirectShowFilters();
		DetectExecuteCleanup();
	}

	public void DetectRegistry()
	{
		DetectExecuteEntry();
		DetectExecuteRegistry();
		DetectExecuteCleanup();
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
