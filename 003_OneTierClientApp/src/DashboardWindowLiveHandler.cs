/*
 * Wraps an IDossierRestApi, held from construction, in synchronous methods that hand results back
 * through ref strings. Each request method waits on the API task through .Result, copies the
 * response Message into the ref argument and reports the outcome in one of two ways: the boolean
 * methods return IsSuccess, and the int methods return the response Code. A null response leaves
 * the ref argument unchanged and yields false, or the fixed negative code in the int methods.
 * Dispose releases nothing of its own.
 */
using System;
using Workstation_Integration;

public class DashboardWindowLiveHandler : IDisposable
{
    IDossierRestApi mRestApi;
    public DashboardWindowLiveHandler(IDossierRestApi iDossierRestApi)
    {
        mRestApi = iDossierRestApi;
    }

    /// <summary>
    /// Picks the request id sent to SendAsync from the content of requestParams. Only the ordinary
    /// branch catches exceptions; a fault in the data-import call propagates to the caller.
    /// </summary>
    public bool LiveServerRequest(string requestID, string requestParams, string ID, string callback, ref string iResponse)
    {
        string searchString = "\"DITask\":\"1\"";

        WorkstationResponse lResponse = null;
        // For example, params containing "DITask":"1" are sent as "DataImportRequest", and any
        // other params are sent under ID.
        if (requestParams.IndexOf(searchString) != -1)
        {
            //Here we check weather the sendAsync() is actully a DataImportRequest or not if it is we pass the
            //requestedID as "DataImportRequest" for simplification
            string new_requestID = "DataImportRequest";
            lResponse = mRestApi.SendAsync(requestParams, new_requestID).Result;
        }
        else
        {
            try
            {
                lResponse = mRestApi.SendAsync(requestParams, ID).Result;
            }
            catch (Exception e)
            {
            }
        }
        // Null here means either that no response came back or that the call threw and the
        // exception was swallowed, so iResponse keeps its incoming value.
        if (lResponse == null)
            return false;
        iResponse = lResponse.Message;
        return lResponse.IsSuccess;
    }

    public bool getDossierCustomVisList(ref string oResponse)
    {
        WorkstationResponse response = null;
        try
        {
            response = mRestApi.GetDossierCustomVisList().Result;
        }
        catch (Exception e)
        {
        }

        if (response == null)
            return false;
        oResponse = response.Message;
        return response.IsSuccess;
    }

    /// <summary>
    /// Unlike its neighbours this call is synchronous, and it reports true whenever no exception is
    /// thrown, whatever string comes back.
    /// </summary>
    public bool getDossierServerURL(ref string oResponse)
    {
        try
        {
            oResponse = mRestApi.GetDossierServerURL();
            
        }
        catch (Exception e)
        {
            return false;
        }
        return true;


    }
    public bool shouldExportToPDF(string nodeKey, string options, ref string iResultBinary)
    {
        WorkstationResponse response = null;
        try
        {
            response = mRestApi.GetPdfBinary(nodeKey, options).Result;
        }
        catch (Exception e)
        {
        }
        if (response == null)
            return false;
        iResultBinary = response.Message;
        return response.IsSuccess;
    }

    /// <summary>
    /// There is no try here, so a failed task surfaces to the caller through .Result as an
    /// AggregateException rather than as false.
    /// </summary>
    public bool GetCSVBinary(string nodeKey, string options, ref string oResultBinary)
    {
        WorkstationResponse response = mRestApi.GetCSVBinary(nodeKey, options).Result;
        if (response != null)
        {
            oResultBinary = response.Message;
            return response.IsSuccess;
        }
        else
        {
            return false;
        }

    }
    /// <summary>
    /// This and the following int-returning methods pass the server's Code through unchanged and
    /// fall back to the same fixed negative value when there is no response. They let exceptions
    /// propagate.
    /// </summary>
    public int GetProjectAccessToken(string projectId, ref string oResultBinary)
    {
        WorkstationResponse response = mRestApi.GetProjectAccessToken(projectId).Result;
        if (response != null)
        {
            oResultBinary = response.Message;
            return (int)response.Code;
        }
        return -2147467259;
    }

    public int GetOnetierProjectInfo(string projectId , ref string oResultBinary)
    {
        WorkstationResponse response = mRestApi.GetOnetierProjectInfo(projectId).Result;
        if (response != null)
        {
            oResultBinary = response.Message;
            return (int)response.Code;
        }
        return -2147467259;
    }

    public int GetSecurityFilter(string projectId,string options, ref string oResultBinary)
    {
        WorkstationResponse response = mRestApi.GetSecurityFilter(projectId, options).Result;
        if (response != null)
        {
            oResultBinary = response.Message;
            return (int)response.Code;
        }
        return -2147467259;
    }

    public int GetDFCSchema(string projectId, ref string oResultBinary)
    {
        WorkstationResponse response = mRestApi.GetDFCSchema(projectId).Result;
        if (response != null)
        {
            oResultBinary = response.Message;
            return (int)response.Code;
        }
        return -2147467259;
    }

    public int ExecuteDataSet(string projectId,string base64EncodedData, ref string oResultBinary)
    {
        WorkstationResponse response = mRestApi.ExecuteDataset(projectId,base64EncodedData).Result;
        if (response != null)
        {
            oResultBinary = response.Message;
            return (int)response.Code;
        }
        return -2147467259;
    }


    /// <summary>
    /// Reuses the generic SendAsync channel under the fixed request id "getCustomDescriptors". It
    /// reads the response without a null check.
    /// </summary>
    public bool GetCustomMessageBundle(string lBodyRequest, ref string oResponse)
    {
        string lServerRequestID = "getCustomDescriptors";
        WorkstationResponse lResponse = mRestApi.SendAsync(lBodyRequest, lServerRequestID).Result;
        oResponse = lResponse.Message;
        return lResponse.IsSuccess;
    }

    public bool OpenDossier(string dossierID, bool ibDossierLink, string requestParams, ref string oResponse)
    {
        WorkstationResponse response = null;

        try
        {
            response = mRestApi.OpenDossier(dossierID, ibDossierLink, requestParams).Result;
        }
        catch (Exception e)
        {
        }
        if (response == null)
            return false;
        oResponse = response.Message;
        return response.IsSuccess;
    }



    /// <summary>
    /// Standard dispose pattern: disposing is true only when called from Dispose(), and the branch
    /// holds nothing to release.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {

        }
    }

    public void Dispose()
    {
        Dispose(true);
        // Tells the runtime not to run a finalizer for this object once it has been disposed
        // explicitly.
        GC.SuppressFinalize(this);
    }

}
