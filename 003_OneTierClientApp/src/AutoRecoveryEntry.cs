/*
 * Holds one item read from the engine's cached command list: its ID, name and modification time,
 * which are fixed at construction, and a checked flag that starts false and can be changed later.
 * Disposing releases nothing; the public Dispose only suppresses finalization.
 */
using System;
using Workstation_Integration;

public class AutoRecoveryEntry : IDisposable
{
    public AutoRecoveryEntry(String iGUID, String iName, String iModificationTime)
    {
        mGUID = iGUID;
        mName = iName;
        mModificationTime = iModificationTime;
        mbChecked = false;
    }

    private String mGUID;
    private String mName;
    private String mModificationTime;
    private Boolean mbChecked;

    private void ReleaseResources()
    {
        
    }

    public String getGUID()
    {
        return mGUID;
    }
    public String getName()
    {
        return mName;
    }
    public String getModificationTime()
    {
        return mModificationTime;
    }

    public void setChecked(Boolean ibChecked)
    {
        mbChecked = ibChecked;
    }
    public Boolean getChecked()
    {
        return mbChecked;
    }

    protected virtual void Dispose(Boolean disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}  
