using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using System;
using System.Windows;
using System.Xml.Serialization;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Picks a value checker for each device data element from its base type, falling back to the
    /// default checker.
    /// </summary>
    public class DataElementNodeValidatorFactory : IDataElementNodeValidatorFactory
    {
        /// <summary>
        /// Resolved lazily from SystemInstances on first use; the setter lets another manager be
        /// supplied instead.
        /// </summary>
        internal ILanguageModelManager LanguageModelMgr
        {
            get
            {
                if (languageModelMgr == null)
                {
                    languageModelMgr = SystemInstances.LanguageModelMgr;
                }
                return languageModelMgr;
            }
            set
            {
                languageModelMgr = value;
            }
        }
        private ILanguageModelManager languageModelMgr;

        public IDataElementNodeValidator GetValidator(IDataElement2 dataElement)
        {
            IDataElementNodeValidator result = null;

            // Starting with the default checker means a null element, or one without a base type,
            // still gets a non-null result.
            result = new DefaultDataElementNodeValidator(dataElement);

            if (dataElement != null)
            {
                // Enumeration is tested before the base type, so an enumerated element always gets
                // the enum checker, whatever its base type.
                if (dataElement.IsEnumeration)
                {
                    result = new EnumDataElementNodeValidator(dataElement);
                }
                else if (dataElement.HasBaseType)
                {
                    // Base types GetTypeId passes through but not listed below (LINT, ULINT,
                    // LWORD, WSTRING, LTIME) reach the default branch, as does the fallback id.
                    ushort baseType = GetTypeId(dataElement.BaseType, 65535);

                    switch ((TypeClass)baseType)
                    {
                        case TypeClass.T_STRING:
                            result = new StringDataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_BOOL:
                            result = new BoolDataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_SINT:
                            result = new SByteDataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_INT:
                            result = new Int16DataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_DINT:
                            result = new Int32DataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_REAL:
                            result = new SingleDataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_LREAL:
                            result = new DoubleDataElementNodeValidator(dataElement);
                            break;

                        // BYTE, BIT and USINT share the single-byte unsigned checker.
                        case TypeClass.T_BYTE:
                        case TypeClass.T_BIT:
                        case TypeClass.T_USINT:
                            result = new ByteDataElementNodeValidator(dataElement);
                            break;

                        // UINT and WORD share the 16-bit unsigned checker; UDINT and DWORD below
                        // share the 32-bit one.
                        case TypeClass.T_UINT:
                        case TypeClass.T_WORD:
                            result = new UInt16DataElementNodeValidator(dataElement);
                            break;

                        case TypeClass.T_UDINT:
                        case TypeClass.T_DWORD:
                            result = new UInt32DataElementNodeValidator(dataElement);
                            break;

                        // All four date and time classes share one checker.
                        case TypeClass.T_TOD:
                        case TypeClass.T_DATE_AND_TIME:
                        case TypeClass.T_DATE:
                        case TypeClass.T_TIME:
                            result = new DateTimeDataElementNodeValidator(dataElement);
                            break;

                        default:
                            result = new DefaultDataElementNodeValidator(dataElement);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// gets the Type id
        /// Special Case for BIT
        /// </summary>
        public ushort GetTypeId(string stType, ushort usDefault)
        {
            if (stType != null)
            {
                // BIT is matched by name, case-insensitively, before any parsing, so "bit" or
                // "Bit" always yields T_BIT without going through the parser.
                if (stType.ToUpperInvariant() == "BIT")          // special case
                {
                    return (ushort)TypeClass.T_BIT;
                }
                else
                {
                    ICompiledType myType = ParseType(stType);
                    // Only the listed classes are passed through; any other parsed class returns
                    // usDefault, as does a null type name.
                    switch (myType.Class)
                    {
                        case TypeClass.T_SINT:
                        case TypeClass.T_USINT:
                        case TypeClass.T_INT:
                        case TypeClass.T_UINT:
                        case TypeClass.T_DINT:
                        case TypeClass.T_UDINT:
                        case TypeClass.T_LINT:
                        case TypeClass.T_ULINT:
                        case TypeClass.T_REAL:
                        case TypeClass.T_LREAL:
                        case TypeClass.T_TIME:
                        case TypeClass.T_DATE:
                        case TypeClass.T_DATE_AND_TIME:
                        case TypeClass.T_TOD:
                        case TypeClass.T_LWORD:
                        case TypeClass.T_BIT:
                        case TypeClass.T_BYTE:
                        case TypeClass.T_WORD:
                        case TypeClass.T_DWORD:
                        case TypeClass.T_STRING:
                        case TypeClass.T_WSTRING:
                        case TypeClass.T_BOOL:
                        case TypeClass.T_LTIME:
                            return (ushort)myType.Class;

                        default:
                            return usDefault;
                    }
                }
            }
            return usDefault;
        }

        /// <summary>
        /// Parses a type name such as "DINT" with the language model, all scanner options off, and
        /// returns the compiled type.
        /// </summary>
        public ICompiledType ParseType(string stType)
        {
            IScanner scanner = this.LanguageModelMgr.CreateScanner(stType, false, false, false, false);
            return this.LanguageModelMgr.CreateParser(scanner).ParseTypeDeclaration();
        }
    }
}
