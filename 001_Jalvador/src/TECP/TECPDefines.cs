using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// Defines status types for TECPStatusPacket messages.
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// Selects which status is carried in a TECPStatusPacket.
        /// </summary>
        ST_STARTUPSTATE     = 0,
        ST_CURRENTPAGE      = 1,
    };

    /// <summary>
    /// Defines startup state for TECPStatusPacket messages.
    /// </summary>
    public enum STARTUP_STATE
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid startup state.
        /// </summary>
        SS_CONNECTED        = 1,
        SS_HMI_PAGE_LOADED  = 2,
        SS_RUNNING          = 3,
        SS_IN_ERROR         = 4,
    };

    /// <summary>
    /// Defines current state for TECPStatusPacket messages.
    /// </summary>
    public enum CURRENT_STATUS
    {
        /// <summary>
        /// Kind of change reported in the current-status field.
        /// </summary>
        CS_STARTUP_STATE    = 0,
        CS_PAGE_CHANGE      = 1,
    };

    /// <summary>
    /// Defines TECP data types used in TECPVarPollResponse messages.
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Numbering starts at 1 and runs to 11 with no gaps; 0 is not a valid format.
        /// </summary>
        DF_INT32     = 1,
        DF_NUMBER    = 2,
        DF_STRLEN    = 3,
        DF_WSTRLEN   = 4,
        DF_RAW       = 5,
        DF_BOOL      = 6,
        DF_ARRAY     = 7,
        DF_LIST      = 8,
        DF_TIME      = 9,
        DF_TRIOSTRING = 10,
        DF_RANGE      = 11,

    };


    /// <summary>
    /// Defines client-side error codes for TECP packets.
    /// </summary>
    public enum TECPErrorCode
    {
        /// <summary>
        /// NO_ERROR is first, so a default-initialised code means no error.
        /// </summary>
        NO_ERROR,
        TIMEOUT_ERROR,		//attempt to receive response from remote device failed
        CONNECT_ERROR,		//client failed to connect to remote device
        SERVER_ERROR,		//server was unable to process request successfully
        FILE_BUSY_ERROR,	//device file busy
        SYNCMODE_ERROR,		//attempt to send asychronous data while synchronous sending was enabled.
        TRANSMIT_ERROR,		//error sending data
        RECEIVE_ERROR,		//error receiving data
        WRITEFILE_ERROR,	//error writing a file
        READFILE_ERROR,		//error reading a file
        MESSAGEID_ERROR,	//message id error
        /// <summary>
        /// Values are implicit and follow declaration order, so inserting a member shifts every
        /// later code.
        /// </summary>
        INVALID_CHUNK_SIZE, //chunk size wrong
    };


    /// <summary>
    /// Defines TECPVarPoll error codes.
    /// </summary>
    public enum TECPVarPollErrors
    {
        /// <summary>
        /// OK is 0 and the following errors number 1 to 3 implicitly.
        /// </summary>
        OK = 0,
        CONTROL_NOT_FOUND,
        PROPERTY_NOT_FOUND,
        VARIABLE_NOT_FOUND,
    };


    /// <summary>
    /// Defines an interface for notifying the client application of any errors
    /// that occured in a network-initiated thread.
    /// </summary>
    public interface ITECPErrorCallback
    {
        /// <summary>
        /// Called for errors raised on threads started by network activity rather than by the
        /// caller.
        /// </summary>
        void ErrorOccurred(TECPErrorCode z_Code);
        /// <summary>
        /// Variant that also passes the exception that caused the error.
        /// </summary>
        void ExceptionOccurred(TECPErrorCode z_Code, System.Exception e);
    }

    /// <summary>
    /// Defines an interface for notifying the client application of a file transfer taking place across TECP
    /// e.g. concurrent communications
    /// </summary>
    public interface ITECPFileTransCallback
    {
        /// <summary>
        /// Reports progress of a file transfer by block number.
        /// </summary>
        void OnBlockTransfer(string z_Filename, int z_Number);
    }

    /// <summary>
    /// Members number from 0 in declaration order, so reordering changes the value of each
    /// property.
    /// </summary>
    public enum TECPSupportedProperties
    {
        X,
        Y,
        Width,
        Height,
        ForeColour,
        BackColour,
        Text,
        Value
    }

    /// <summary>
    /// Defines an interface for the client application to notify when something happens with the
    /// reconnection work.
    /// </summary>
    public interface IJalvadorReconnectionListener
    {
        /// <summary>
        /// z_Remaining gives how many reconnection attempts are left.
        /// </summary>
        void ReconnectionAttempt(int z_Id, int z_Remaining);
        /// <summary>
        /// On success the listener also receives the HMI name, file size and poll timeout.
        /// </summary>
        void ReconnectionSuccess(int z_Id, int z_Remaining, string z_HMIName, int z_FileSize, int z_PollTimeout);
        void ReconnectionFailure(int z_Id, int z_Remaining);
    }
}
