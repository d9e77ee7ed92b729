/*
 * Reads and writes drive parameters through an online device. A read collects the given nodes and
 * one level of their children, sends them in requests of up to 20 data tags, and maps each reply
 * entry back to its node through a 1-based position echoed by the drive. The data then goes to the
 * node's value, its value at login, or its parameter signature. A write prepares online values on
 * the nodes and flushes the device's prepared variable references in batches, then shows the
 * collected errors in one message. Raw byte reads split a length into 1024-byte requests at
 * consecutive addresses, and the Flash methods issue one 2-byte read of this kind. Most failures
 * are caught and end up on a node's Error, in DriveReadErrors, or as a false result.
 */
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Holds no connection of its own. Every call uses the injected device, except the
    /// FlashDriveGKP overloads, which take or create another one.
    /// </summary>
    public class DriveReadWriteService : IDriveReadWriteService5, IDriveReadWriteService4, IDisposable
    {
        private IOnlineDevice2 onlineDevice;
        private IMessageService messageService;
        /// <summary>
        /// Set to the number of nodes passed in, not counting children, at the start of
        /// GetParameters and WriteParameterValues.
        /// </summary>
        int numParams;
        /// <summary>
        /// Reset at the start of each read buffer and counted up for every reply entry stored
        /// successfully. It therefore only reflects the last buffer.
        /// </summary>
        int numCompleted;

        /// <summary>
        /// Maximum number of data tags put into one read request. For example, 45 nodes go out as
        /// 20, 20 and then 5.
        /// </summary>
        int uploadBufferSize = 20;
        /// <summary>
        /// Threshold for flushing prepared writes. WriteParameterValues uses a local counter with
        /// the same name and reaches this field through "this".
        /// </summary>
        int writeBufferSize = 20;

        /// <summary>
        /// Receives visible, non-bitfield nodes whose reply entry carried the error bit. Nothing in
        /// this class clears the list, so entries from earlier reads stay in it.
        /// </summary>
        List<IDataElementNode3> driveReadErrors = new List<IDataElementNode3>();

        /// <summary>
        /// Selects, for a read, which setter receives the bytes. ParameterSignature also changes
        /// the requested address and size.
        /// </summary>
        enum TargetDataElementNodeProperty
        {
            Value,
            DriveValueAtLogin,
            ParameterSignature
        }

        public DriveReadWriteService(IOnlineDevice2 onlineDevice, IMessageService messageService)
        {
            this.onlineDevice = onlineDevice;
            this.messageService = messageService;
        }

        public List<IDataElementNode3> DriveReadErrors
        {
            get { return driveReadErrors; }
        }

        /// <summary>
        /// Unlike the plural readers, this path adds children only when the node is not a bitfield,
        /// and it never shows progress.
        /// </summary>
        public void GetParameterValue(IDataElementNode dataElementNode)
        {
            GetParameter(dataElementNode, TargetDataElementNodeProperty.Value);
        }

        public void GetParameterValues(IEnumerable<IDataElementNode> dataElementNodes)
        {
            GetParameters(dataElementNodes, TargetDataElementNodeProperty.Value);
        }

        public void GetValuesInDriveAtLogin(IEnumerable<IDataElementNode> dataElementNodes)
        {
            GetParameters(dataElementNodes, TargetDataElementNodeProperty.DriveValueAtLogin);
        }

        public void GetParameterSignatures(IEnumerable<IDataElementNode> dataElementNodes)
        {
            GetParameters(dataElementNodes, TargetDataElementNodeProperty.ParameterSignature);
        }

        private void GetParameters(IEnumerable<IDataElementNode> dataElementNodes, TargetDataElementNodeProperty readToField)
        {
            IProgressCallback progressCallback = null;
            // A progress dialog is opened only for more than ten top-level nodes. Children are not
            // counted toward this threshold.
            if (dataElementNodes.Count() > 10)
            {
                progressCallback = SystemInstances.Engine.StartLengthyOperation();
            }
            try
            {
                // Gather Nodes including children.
                List<IDataElementNode> tempNodeList = new List<IDataElementNode>();
                // The list holds all top-level nodes first, then their direct children, including
                // those of bitfields. For example, [A(a1,a2), B] becomes [A, B, a1, a2].
                // Grandchildren are not added.
                tempNodeList.AddRange(dataElementNodes);
                foreach (IDataElementNode node in dataElementNodes)
                {
                    if (node.HasChildren)
                    {
                        tempNodeList.AddRange(node.Children);
                    }
                }

                // Initialize Max Task
                int maxTaskCount = tempNodeList.Count();
                // The task length includes the children, so it matches the one progress step taken
                // per entry below.
                if (readToField == TargetDataElementNodeProperty.Value || readToField == TargetDataElementNodeProperty.DriveValueAtLogin)
                {
                    if (progressCallback != null)
                    {
                        progressCallback.NextTask("Reading Parameter Values", maxTaskCount, "");
                    }
                }
                if (readToField == TargetDataElementNodeProperty.ParameterSignature)
                {
                    if (progressCallback != null)
                    {
                        progressCallback.NextTask("Reading Parameter Signatures", maxTaskCount, "");
                    }
                }

                if (dataElementNodes != null)
                {
                    if (progressCallback != null)
                    {
                        progressCallback.TaskProgress("Initialize", 0);
                    }

                    List<IDataElementNode> readBuffer = new List<IDataElementNode>();
                    int readBufferSize = 0;

                    // Counts the input again, without children.
                    numParams = dataElementNodes.Count();
                    foreach (IDataElementNode dataElementNode in tempNodeList)
                    {
                        if (dataElementNode != null)
                        {
                            readBuffer.Add(dataElementNode);

                            readBufferSize++;

                            // Once 20 nodes are collected, they are sent and the buffer starts
                            // over. Whatever is left after the loop goes out in one final call.
                            if (readBufferSize >= uploadBufferSize)
                            {
                                GetOneBufferOfParameterValues(readBuffer, readToField);
                                // All of readBuffer has been consumed
                                readBuffer.Clear();
                                readBufferSize = 0;
                            }
                        }
                        // Progress advances for every entry, including null ones that are not
                        // sent.
                        if (progressCallback != null)
                        {
                            progressCallback.TaskProgress("", 1);
                        }
                    }

                    // Finish the last bit that wasn't read yet
                    GetOneBufferOfParameterValues(readBuffer, readToField);
                }
                if (progressCallback != null)
                {
                    progressCallback.TaskProgress("");
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even when the read threw, which the catch above silences, so the progress
                // dialog is always closed.
                if (progressCallback != null)
                {
                    progressCallback.Finish();
                }
            }
        }

        private void GetParameter(IDataElementNode dataElementNode, TargetDataElementNodeProperty readToField)
        {
            // Get Parameter
            try
            {
                // The parent is sent along with its children, so a structured parameter and its
                // members are refreshed by the same batching loop used in GetParameters.
                var dataElementNodes = new List<IDataElementNode>();
                dataElementNodes.Add(dataElementNode);

                // Get Children 
                if (dataElementNode.HasChildren && !dataElementNode.IsBitfield)
                {
                    dataElementNodes.AddRange(dataElementNode.Children);
                }

                // Read Parameters
                var readBuffer = new List<IDataElementNode>();
                int readBufferSize = 0;
                foreach (IDataElementNode currDataElementNode in dataElementNodes)
                {
                    if (currDataElementNode != null)
                    {
                        readBuffer.Add(currDataElementNode);
                        readBufferSize++;
                        if (readBufferSize >= uploadBufferSize)
                        {
                            GetOneBufferOfParameterValues(readBuffer, readToField);
                            readBuffer.Clear();
                            readBufferSize = 0;
                        }
                    }
                }
                GetOneBufferOfParameterValues(readBuffer, readToField);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends one request containing a data tag per node and decodes the reply into those nodes.
        /// Request tag i carries i+1 as its position, and the reply entry's low 15 bits give that
        /// position back. A position of 3, for example, refers to the node at index 2.
        /// </summary>
        private void GetOneBufferOfParameterValues(IEnumerable<IDataElementNode> dataElementNodes, TargetDataElementNodeProperty readToField)
        {
            // The count covers only this buffer.
            numCompleted = 0;
            try
            {
                // Create Service
                ITaggedServiceWriter service = onlineDevice.CreateService(3, 1);
                // All data tags for this buffer go under a single complex tag, so the whole buffer
                // is one round trip.
                IComplexNodeWriter writer = service.AddComplexTag(129);

                // ElementAt is called repeatedly on the IEnumerable. The buffer passed in is a
                // List, so each call is a direct index rather than a fresh enumeration.
                for (ushort i = 0; i < dataElementNodes.Count(); i++)
                {
                    try
                    {
                        // The cast keeps only the low 32 bits of ParameterId.
                        uint targetAddress = (uint)dataElementNodes.ElementAt(i).ParameterId;
                        var bytesToRead = dataElementNodes.ElementAt(i).MaxBytes;

                        if (readToField == TargetDataElementNodeProperty.ParameterSignature)
                        {
                            targetAddress = targetAddress + 8192; // read-time parameter signature
                            // A signature request always asks for 4 bytes, whatever the node's
                            // MaxBytes. The reply decoding below has to use the same size.
                            bytesToRead = 4;
                        }

                        // Add Read Data
                        IDataNodeWriter tagView = writer.AddDataTag(22, ContentAlignment.Align40);	// MC_ACC_PARA_LONG_AN_MMC is communications interface to read parameter from drive 
                        tagView.Write(0u);									// Station Index
                        tagView.Write(0u);									// Drive Index
                        tagView.Write(targetAddress);			            // Parameter ID shortened from virtual paramterId into only the ID by casting as uint
                        // Integer division turns a bit offset into a byte index. For example, an
                        // offset of 19 gives 2.
                        tagView.Write(dataElementNodes.ElementAt(i).BitOffset / 8);  // Parameter Index
                        tagView.Write((ushort)(bytesToRead)); 			    // Max Bytes 
                        tagView.Write((ushort)(i + 1));						// Subindext shortened from virtual DataElementId in to the subindex of the datalist

                        // A node that reaches this line starts the read with no error, so any
                        // Error seen afterwards comes from this request.
                        dataElementNodes.ElementAt(i).Error = string.Empty; // Reset Parameter Error

                    }
                    catch (Exception ex)
                    {
                        // A node whose tag could not be built keeps the exception text as its
                        // error.
                        dataElementNodes.ElementAt(i).Error = ex.Message;
                    }
                }

                // Execute Service and get result
                IServiceReader reader = onlineDevice.ExecuteService(service);

                // A reply with any other header is ignored. In that case the nodes keep their old
                // values and their cleared Error.
                if ((reader.Header.CommandGroup == 131) && (reader.Header.Command == 1))
                {
                    bool[] readComplete = new bool[dataElementNodes.Count()];
                    for (int i = 0; i < readComplete.Length; i++)
                    {
                        readComplete[i] = false;
                    }
                    foreach (IServiceTagReader tagView in reader)
                    {

                        // Only tags with id 1 hold parameter entries. Other tags are skipped.
                        if (tagView.TagId != 1)
                        {
                            continue;
                        }
                        // Each entry starts with a 2-byte id, followed by the data. Fewer than 2
                        // remaining bytes ends this tag.
                        while (tagView.UnreadContentSize >= 2)
                        {
                            ushort dataElementID = (ushort)tagView.ReadShort();
                            // The top bit is masked off, so an id of 0x8003 gives position 3 while
                            // its error bit is tested below.
                            ushort subIndex = (ushort)(dataElementID & 0x7FFF);
                            try
                            {
                                // Position 0 ends this tag's entries.
                                if (subIndex == 0)
                                {
                                    break;
                                }
                                subIndex--;
                                // An out-of-range position also stops reading this tag, because
                                // the rest of its layout can no longer be trusted.
                                if (subIndex >= dataElementNodes.Count() || subIndex < 0)
                                {
                                    break;
                                }

                                // If the node does not implement IDataElementNode5, the cast gives
                                // null. The next line then throws, and the catch below records
                                // that message as the node's error.
                                var node = dataElementNodes.ElementAt(subIndex) as IDataElementNode5;

                                var bytesToRead = node.MaxBytes;

                                // Look at the if statement above ushort targetAddress
                                if (readToField == TargetDataElementNodeProperty.ParameterSignature)
                                {
                                    bytesToRead = 4;
                                }

                                // The data bytes are consumed before the error bit is checked, and
                                // before a hidden entry is skipped, so the next entry is read from
                                // the right position.
                                var bytes = tagView.ReadBytes(bytesToRead);

                                // Hidden bitfield children are skipped without an error and
                                // without counting them as completed.
                                if (node.IsBitfield)
                                {
                                    if (string.IsNullOrEmpty(node.VisibleName)) // then it's a hidden 'Bit Fields' child
                                    {
                                        continue;
                                    }
                                }

                                // Error occured, if upper bit (0x8000) of subIndex is set.
                                // To mute the bit, subIndexErrBit has to be 0x7fff.
                                if ((dataElementID & 0x8000) >= 0x8000)
                                {
                                    // Failed bitfields and unnamed nodes are kept out of the error
                                    // list, but they still receive the error text.
                                    if (!node.IsBitfield && !string.IsNullOrEmpty(node.VisibleName)) // Do not list empty hidden child nodes.
                                    {
                                        driveReadErrors.Add(node);
                                    }
                                    // The throw lands in the per-entry catch. The node's Error is
                                    // set, and reading continues with the next entry.
                                    throw new Exception("Parameter Read Error");
                                }

                                if (readToField == TargetDataElementNodeProperty.Value)
                                {
                                    // if the ParameterId is along the node of Drive Signature name and Drive Signature Number (constructed in drive), 
                                    // there is no need to set the value because the information 
                                    // they carry only need to be updated once and be concatenated together to show a string containing the information of Name and Number.
                                    if (!((node.ParameterId == 986) || (node.ParameterId == 985)))
                                    {
                                        // Parameters 985 and 986 are skipped for values and for
                                        // values at login, but not for signatures.
                                        node.SetValue(bytes);
                                    }
                                }
                                else if (readToField == TargetDataElementNodeProperty.ParameterSignature)
                                {
                                    node.SetParameterSignatureInDrive(bytes);
                                }
                                else
                                {
                                    if (!((node.ParameterId == 986) || (node.ParameterId == 985)))
                                    {
                                        node.SetValueInDriveAtLogin(bytes);
                                    }
                                }
                                numCompleted++;
                                readComplete[subIndex] = true;
                            }
                            catch (Exception exSub)
                            {
                                // Only this node gets the error. The others in the buffer keep
                                // their results.
                                dataElementNodes.ElementAt(subIndex).Error = exSub.Message;
                            }
                        }
                    }
                    // The reader is disposed only when the header matched.
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-entry handling, such as creating or executing the
                // service, marks every node in this buffer with the same message.
                foreach (IDataElementNode failedNode in dataElementNodes)
                {
                    failedNode.Error = ex.Message;
                }
            }
        }

        /// <summary>
        /// Reads from the device passed to the constructor. Returns true with the bytes, or false
        /// with an empty array.
        /// </summary>
        public bool GetBytesFromDrive(uint address, ushort totalBytesToRead, out byte[] readBytes)
        {
            return GetBytesFromDrive(address, totalBytesToRead, onlineDevice, out readBytes);
        }

        /// <summary>
        /// Splits the request into chunks of at most 1024 bytes, each read from the address plus
        /// the bytes already requested. For 2500 bytes the loop requests 1024 at address, 1024 at
        /// address+1024 and 452 at address+2048.
        /// </summary>
        private bool GetBytesFromDrive(uint address, ushort totalBytesToRead, IOnlineDevice device, out byte[] readBytes)
        {
            uint maxBytesPerTransfer = 1024;
            uint remainingBytesToTransfer = totalBytesToRead;
            uint bytesToTransfer = maxBytesPerTransfer < remainingBytesToTransfer ? maxBytesPerTransfer : remainingBytesToTransfer;
            uint transfers = 0;
            // Stays empty unless every chunk succeeds, because the collected bytes are copied out
            // only after the loop.
            readBytes = new byte[0];

            // Shared with the local function below, which appends each chunk's bytes here.
            List<byte> flashBytes = new List<byte>();

            // this is a local subfunc
            bool IssueReadCommand()
            {
                // Any exception inside the local function becomes false, which ends the whole
                // read.
                try
                {
                    // Create Service
                    ITaggedServiceWriter service = device.CreateService(3, 1);
                    IComplexNodeWriter writer = service.AddComplexTag(129);

                    #region Create Service for Reading Bytes

                    try
                    {
                        // Read Data from AN iPar (special service route to get flash on the drive)
                        IDataNodeWriter tagView = writer.AddDataTag(22, ContentAlignment.Align40);	// MC_ACC_PARA_LONG_AN_MMC is communications interface to read data from the drive flash 
                        tagView.Write(0u);									// Station Index
                        tagView.Write(0u);									// Drive Index
                        // The offset is computed in uint, so the chunk address moves by 1024 per
                        // completed transfer.
                        tagView.Write(address + transfers * maxBytesPerTransfer);		    // some address 
                        // Index field set to 0. The parameter reader fills this slot with
                        // BitOffset/8.
                        tagView.Write(0u);
                        tagView.Write((ushort)(bytesToTransfer)); 			// Number Of Bytes to read
                        // Only one tag is sent, so the reply entry carries position 1.
                        tagView.Write((ushort)1);									// Index of the DataElementID of this service shortened from  parameter read in sequence (DataElementID) 
                    }
                    catch
                    {
                        return false;
                    }

                    #endregion

                    // Execute Service and get result
                    IServiceReader reader = device.ExecuteService(service);

                    // A reply with another header adds no bytes.
                    if ((reader.Header.CommandGroup == 131) && (reader.Header.Command == 1))
                    {
                        foreach (IServiceTagReader tagView2 in reader)
                        {
                            if (tagView2.TagId != 1)
                            {
                                continue;
                            }
                            while (tagView2.UnreadContentSize >= 2)
                            {
                                ushort dataElementID = (ushort)tagView2.ReadShort();
                                ushort subIndex = (ushort)(dataElementID & 0x7FFF);
                                try
                                {
                                    // Position 0 ends the tag, as in the parameter reader.
                                    if (subIndex == 0)
                                    {
                                        break;
                                    }
                                    subIndex--;

                                    // The chunk's bytes are consumed before the error bit is
                                    // checked. On error they are already in the list, but false is
                                    // returned and readBytes stays empty.
                                    flashBytes.AddRange(tagView2.ReadBytes((int)bytesToTransfer));

                                    // Check subindex errors
                                    if ((dataElementID & 0x8000) >= 0x8000)
                                    {
                                        // Data read attempt failed, 
                                        throw new Exception("Drive Read Error");
                                    }

                                    // Pumps the Windows Forms message loop between entries, so the
                                    // user interface keeps responding during a long multi-chunk
                                    // read.
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                catch
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }

                return true;
            }


            // A total of 0 means the loop never runs, and the method returns true with an empty
            // array.
            while (bytesToTransfer != 0)
            {
                if (!IssueReadCommand())
                {
                    return false;
                }

                // Counted only after a successful chunk, so the next chunk's address and the
                // remaining length advance together.
                transfers += 1;

                // deduct bytes transfered from remaining bytes
                remainingBytesToTransfer = remainingBytesToTransfer > maxBytesPerTransfer ? remainingBytesToTransfer - maxBytesPerTransfer : 0;
                // set up next transfer...
                bytesToTransfer = maxBytesPerTransfer < remainingBytesToTransfer ? maxBytesPerTransfer : remainingBytesToTransfer;

            }//loops here til no more bytes to transfer

            readBytes = flashBytes.ToArray();

            return true;
        }

        public void WriteChangedParameterValues(IEnumerable<IDataElementNode> dataElementNodes)
        {
            // Keeps only nodes whose ValueChanged is set. A node that does not implement
            // IHasValueChanged makes the cast throw InvalidCastException.
            var writeBuffer = dataElementNodes.Where(p => ((IHasValueChanged)p).ValueChanged ).ToList();
            WriteParameterValues(writeBuffer);
        }
        public void WriteParameterValue(IDataElementNode dataElementNode)
        {
            List<IDataElementNode> writeBuffer = new List<IDataElementNode>();
            writeBuffer.Add(dataElementNode);
            // Routed through the changed-value filter, so an unchanged node is not written.
            // ForceWriteParameterValue skips that filter.
            WriteChangedParameterValues(writeBuffer);
        }
        public void ForceWriteParameterValue(IDataElementNode dataElementNode)
        {
            List<IDataElementNode> writeBuffer = new List<IDataElementNode>();
            writeBuffer.Add(dataElementNode);
            WriteParameterValues(writeBuffer);
        }

        /// <summary>
        /// Sets PreparedOnlineValue directly instead of going through the node's own value. It then
        /// writes every reference the device currently has prepared, not only this node's. Any
        /// exception is swallowed.
        /// </summary>
        public void ForceWriteParameterWithoutUsingValueProperty(IDataElementNode dataElementNode, object value)
        {
            try
            {
                if (dataElementNode.HasChildren)
                {
                    // A value such as "{1,2,3}" has its braces trimmed and is split on commas,
                    // giving "1", "2" and "3" for children 0 to 2. Spaces after the commas are
                    // kept.
                    var childValues = value.ToString().Trim(new char[] { '{', '}' }).Split(new char[] { ',' });
                    if (childValues != null)
                    {
                        for (int i = 0; i < childValues.Length; i++)
                        {
                            dataElementNode.Children[i].PreparedOnlineValue = childValues[i];
                        }

                        var preparedVarRefs = onlineDevice.PreparedVarRefs;
                        onlineDevice.WriteVariables(preparedVarRefs);
                    }
                }
                else
                {
                    dataElementNode.PreparedOnlineValue = value;

                    var preparedVarRefs = onlineDevice.PreparedVarRefs;
                    onlineDevice.WriteVariables(preparedVarRefs);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Prepares each downloadable, writable node and writes the device's prepared references in
        /// batches. Per-node failures are collected with the node's id and name, and shown in a
        /// single information message.
        /// </summary>
        public void WriteParameterValues(IEnumerable<IDataElementNode> dataElementNodes)
        {
            if (dataElementNodes != null)
            {
                var errors = new StringBuilder();

                try
                {
                    int writeBufferSize = 0;
                    numParams = dataElementNodes.Count();
                    foreach (IDataElementNode dataElementNode in dataElementNodes)
                    {
                        try
                        {
                            if (dataElementNode.Download && !dataElementNode.IsReadOnly)
                            {
                                dataElementNode.SetPrepareOnlineValue();
                            }

                            // The check runs after the current node is prepared. The first flush
                            // therefore holds 21 prepared nodes, and later flushes hold 20. The
                            // counter counts every node, whether or not it was prepared.
                            if (writeBufferSize >= this.writeBufferSize)
                            {
                                var preparedVarRefs = onlineDevice.PreparedVarRefs;
                                if (preparedVarRefs.Count() > 0)
                                {
                                    onlineDevice.WriteVariables(preparedVarRefs);
                                }
                                writeBufferSize = 0;
                            }
                            writeBufferSize++;
                            // Keeps the Windows Forms user interface responsive while a long list
                            // is prepared.
                            System.Windows.Forms.Application.DoEvents();
                        }
                        catch (Exception ex)
                        {
                            errors.AppendLine(dataElementNode.ParameterId + ":" + dataElementNode.VisibleName + ", " + ex.Message);
                        }
                    }

                    // Writes whatever was prepared since the last flush, if anything.
                    var varRefs = onlineDevice.PreparedVarRefs;
                    if (varRefs.Count() > 0)
                    {
                        onlineDevice.WriteVariables(varRefs);
                    }
                }
                catch (Exception ex)
                {
                    errors.AppendLine(ex.Message);
                }

                // Having error pop-up every time writing something to drive made user frustrated
                if (errors.Length > 0)
                {
                    messageService.Information(errors.ToString());
                }
            }
        }
        /// <summary>
        /// Reads 2 bytes at a fixed address through the service's own device and discards the
        /// bytes, returning only whether the read succeeded. If the device was not connected, it is
        /// connected for the call and disconnected afterwards.
        /// </summary>
        public bool FlashSelectedDriveGKP()
        {
            bool result = false;
            byte[] readBytes = new byte[2];
            try
            {
                if (onlineDevice.IsConnected)
                {
                    result = GetBytesFromDrive(0xffffffff, 2, out readBytes);
                }
                else
                {
                    onlineDevice.Connect();
                    result = GetBytesFromDrive(0xffffffff, 2, out readBytes);
                    onlineDevice.Disconnect();
                }
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Creates a temporary device for the drive's gateway and address. If that device is not an
        /// IOnlineDevice17, the null result makes Connect throw.
        /// </summary>
        public bool FlashDriveGKP(IInverterDrive7 drive)
        {
            bool result = false;
            byte[] readBytes = new byte[2];
            IOnlineDevice17 onlineDevice = null;
            try
            {
                onlineDevice = SystemInstances.OnlineMgr.CreateOnlineDevice(drive.Gateway.Name, drive.DeviceAddress) as IOnlineDevice17;
                onlineDevice.Connect();
                result = GetBytesFromDrive(0xffffffff, 2, onlineDevice, out readBytes);
            }
            catch
            {
                // On any failure, the same read is attempted on the service's own device, but its
                // result is ignored. The method then returns false.
                FlashSelectedDriveGKP();
            }
            finally
            {
                // The temporary device is always disconnected and disposed here, whether the read
                // succeeded or not.
                if (onlineDevice != null)
                {
                    onlineDevice.Disconnect();
                    ((IDisposable)onlineDevice).Dispose();
                    onlineDevice = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Connects the caller's device, reads, and always disconnects it afterwards. The device is
        /// not disposed, and setting the parameter to null does not affect the caller's reference.
        /// </summary>
        public bool FlashDriveGKP(IOnlineDevice17 onlineDevice)
        {
            bool result = false;
            byte[] readBytes = new byte[2];
            try
            {
                onlineDevice.Connect();
                result = GetBytesFromDrive(0xffffffff, 2, onlineDevice, out readBytes);
            }
            catch
            {

            }
            finally
            {
                if (onlineDevice != null)
                {
                    onlineDevice.Disconnect();
                    onlineDevice = null;
                }
            }
            return result;
        }
        public void Dispose()
        {
            Dispose(true);

        }

        /// <summary>
        /// Only drops the device reference. The device is neither disconnected nor disposed here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            onlineDevice = null;
        }
    }

    /// <summary>
    /// Extension method to help with sorting an ObservableCollection
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Inserts the item before the first element that compares greater than it, so items that
        /// compare equal keep their insertion order. For example, inserting 3 into [1,3,5] gives
        /// [1,3,3,5]. The scan is linear, and the collection is assumed to be sorted already.
        /// </summary>
        public static void InsertSorted<T>(this ObservableCollection<T> collection, T item, Comparison<T> comparison)
        {
            if (collection.Count == 0)
            {
                collection.Add(item);
            }
            else
            {
                bool appendAtEnd = true;
                for (int i = 0; i < collection.Count; i++)
                {
                    int result = comparison(collection[i], item);
                    if (result > 0)
                    {
                        collection.Insert(i, item);
                        appendAtEnd = false;
                        break;
                    }
                }
                // No element compared greater, so the item goes last.
                if (appendAtEnd)
                {
                    collection.Add(item);
                }
            }
        }
    }
}
