/*
 * Saves and restores a simulator project as XML and moves TREx device configuration and macro
 * files between disk and the engine. getProjectConfigurationString captures the engine's "*SAVE"
 * output and the annotations, macros and rung comments held in the PlcModel.
 * loadProjectConfiguration reverses it: it first sends the saved configuration lines back to the
 * engine, then writes annotation text into the model slots named by each element's Index
 * attribute. The TREx import and export methods use the same engine command channel and pass text
 * through one line at a time. Macro text is exchanged as numbered <M:n> blocks.
 */
using PLCSim.Model;
using System.Text;
using static PLCSim.Model.PlcEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Windows;
using System.Configuration;

namespace PLCSim.Utils
{
    /// <summary>
    /// Holds no state of its own. Every method works on the PlcModel it is given, or on the engine
    /// through plcDllConfigCmdProcess, which is imported from PlcEngine by the using static
    /// directive.
    /// </summary>
    public static class ConfigurationManager
    {

        /// <summary>
        /// Restores a project saved by getProjectConfigurationString. Any failure, such as a
        /// missing element, a non-numeric Index or an index beyond a collection, stops the load,
        /// is reported through the model's errorMessageString and returns false; the sections
        /// applied before the failing one stay applied.
        /// </summary>
        public static bool loadProjectConfiguration(PlcModel model, string source)
        {
            // Every step runs inside this try, so any exception turns into a false return with a
            // message instead of reaching the caller.
            try
            {
                XElement root;
                XElement? xelement;
                // Throws on malformed XML, so nothing at all is loaded in that case.
                var xe = XElement.Parse(source);

                // PLCConfig is required: if it is absent the null-forgiving access throws and the
                // load ends. Its text is split into one engine command per line. These commands
                // are sent before any annotation is touched, so if a later section fails the
                // engine keeps the new configuration.
                var plcConfigs = xe.Element("PLCConfig")!.Value.Split("\n");
                //Send configuration commands to DLL to generate new comparators.
                model.sendConfigurationToPlcEngine(plcConfigs);
                
                var macroList = xe.Element("Macros");
                if (macroList != null)
                {
                    // Macro elements hold MacroString and MacroAnnotations children rather than
                    // bare annotations. That is why they are handled here rather than by
                    // assignAnnotationStringsFromXML, which reads every child as an annotation.
                    var macros = macroList.Elements();
                    for (var i = 0; i < macros.Count(); i++)
                    {
                        root = macros.ElementAt(i);
                        // The Index attribute is used directly as the slot in model.plcMacros. A
                        // value outside that collection throws and ends the load.
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        if (root != null)
                        {
                            // Replaces the macro's whole text with the saved string.
                            model.plcMacros[index].MacroString = root.Element("MacroString")!.Value;
                            var annotations = root.Element("MacroAnnotations")!.Elements();
                            for (int j = 0; j < annotations.Count(); j++)
                            {
                                xelement = annotations.ElementAt(j);
                                // Each annotation's own Index attribute selects its slot. For
                                // example, <Annotation Index="3">Start</Annotation> sets
                                // Annotations[3].AnnotationString to "Start".
                                model.plcMacros[index].Annotations[int.Parse(xelement.Attribute("Index")!.Value)].AnnotationString = xelement.Value;
                            }
                        }
                    }
                }

                // Each object section is optional. An absent section leaves those objects
                // unchanged, and a present one only overwrites the objects it lists. Objects
                // missing from the file keep their current annotations, because nothing is cleared
                // first.
                xelement = xe.Element("Timers");
                if (xelement != null)
                {
                    var timersList = xelement.Elements();
                    for (var i = 0; i < timersList.Count(); i++)
                    {
                        root = timersList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        // The Timer element's children are its Annotation elements, which the
                        // helper copies by index.
                        assignAnnotationStringsFromXML(root, model.plcTimers[index]);
                    }
                }

                xelement = xe.Element("Counters");
                if (xelement != null)
                {
                    var countersList = xelement.Elements();
                    for (var i = 0; i < countersList.Count(); i++)
                    {
                        root = countersList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        // Counters, and the sections after them, follow the same pattern as
                        // timers, each against its own model collection.
                        assignAnnotationStringsFromXML(root, model.plcCounters[index]);
                    }
                }

                xelement = xe.Element("WorkBits");
                if (xelement != null)
                {
                    var workbitList = xelement.Elements();
                    for (var i = 0; i < workbitList.Count(); i++)
                    {
                        root = workbitList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        assignAnnotationStringsFromXML(root, model.plcWorkBits[index]);
                    }
                }

                xelement = xe.Element("HoldBits");
                if (xelement != null)
                {
                    var holdbitList = xelement.Elements();
                    for (var i = 0; i < holdbitList.Count(); i++)
                    {
                        root = holdbitList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        assignAnnotationStringsFromXML(root, model.plcHoldBits[index]);
                    }
                }

                xelement = xe.Element("Alarms");
                if (xelement != null)
                {
                    var alarmList = xelement.Elements();
                    for (var i = 0; i < alarmList.Count(); i++)
                    {
                        root = alarmList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        assignAnnotationStringsFromXML(root, model.plcAlarms[index]);
                    }
                }

                xelement = xe.Element("AnalogOutputs");
                if (xelement != null)
                {
                    var analogOutputList = xelement.Elements();
                    for (var i = 0; i < analogOutputList.Count(); i++)
                    {
                        root = analogOutputList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        assignAnnotationStringsFromXML(root, model.plcAnalogOutputs[index]);
                    }
                }

                xelement = xe.Element("Comparators");
                if (xelement != null)
                {
                    var comparatorList = xelement.Elements();
                    for (var i = 0; i < comparatorList.Count(); i++)
                    {
                        root = comparatorList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        assignAnnotationStringsFromXML(root, model.plcComparators[index]);
                    }
                }

                // Simulated units are matched by their Index attribute, which holds the SlaveNum,
                // since the saver skips units with a UseCount of zero.
                if (xe.Element("SimulatedUnits") != null)
                {
                    // Materialised into a list so the loop indexes it directly instead of
                    // re-enumerating it.
                    var simUnitsList = xe.Element("SimulatedUnits")!.Elements().ToList();
                    for (var i = 0; i < simUnitsList.Count; i++)
                    {
                        var simUnitRoot = simUnitsList[i];
                        // model.simulatedUnits is indexed by this saved SlaveNum. A unit's
                        // position in that collection must therefore equal its SlaveNum for the
                        // annotations to reach it.
                        var slaveNum = int.Parse(simUnitRoot.Attribute("Index")!.Value);

                        // Unlike the top-level sections, DigitalInputs and DigitalOutputs are
                        // required inside each unit. A missing one throws and ends the load.
                        var digitalInputList = simUnitRoot.Element("DigitalInputs")!.Elements();
                        for (var j = 0; j < digitalInputList.Count(); j++)
                        {
                            root = digitalInputList.ElementAt(j);
                            var index = int.Parse(root.Attribute("Index")!.Value);
                            assignAnnotationStringsFromXML(root, model.simulatedUnits[slaveNum].DigitalInputs[index]);
                        }

                        var digitalOutputList = simUnitRoot.Element("DigitalOutputs")!.Elements();
                        for (var j = 0; j < digitalOutputList.Count(); j++)
                        {
                            root = digitalOutputList.ElementAt(j);
                            var index = int.Parse(root.Attribute("Index")!.Value);
                            assignAnnotationStringsFromXML(root, model.simulatedUnits[slaveNum].DigitalOutputs[index]);
                        }
                    }
                }

                // The saver writes a comment for every rung, so a file it produced overwrites all
                // of them.
                xelement = xe.Element("RungComments");
                if (xelement != null)
                {
                    var rungCommentsList = xelement.Elements();
                    for (var i = 0; i < rungCommentsList.Count(); i++)
                    {
                        root = rungCommentsList.ElementAt(i);
                        var index = int.Parse(root.Attribute("Index")!.Value);
                        // The element's text becomes the rung comment as it is. An empty element
                        // gives an empty comment.
                        model.plcRungs[index].RungComment = root.Value;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // The caller gets only false; the reason is left in errorMessageString, prefixed
                // so it reads as a load failure.
                model.errorMessageString = $"The project could not be loaded: {e.Message}";
                return false;
            }
        }

        // Assigns annotation values from a given XML tag for PlcObjects with indexed annotations.
        private static void assignAnnotationStringsFromXML(XElement root, PlcObject targetObject)
        {
            // A null element or object is skipped without any change or error.
            if (root == null || targetObject == null) 
            {
                return;
            }

            // Every child element is taken as an annotation and must carry a numeric Index
            // attribute within the target's Annotations, otherwise int.Parse or the indexer
            // throws.
            var annotationList = root.Elements();
            for (int i = 0; i < annotationList.Count(); i++)
            {
                var annotationRoot = annotationList.ElementAt(i);
                var annotationIndex = int.Parse(annotationRoot.Attribute("Index")!.Value);
                targetObject.Annotations[annotationIndex].AnnotationString = annotationRoot.Value;
            }
        }

        /// <summary>
        /// Builds the XML that loadProjectConfiguration reads back. The root element is PLCProj and
        /// every section appears even when it is empty. Only objects with a nonzero UseCount are
        /// written, each with all six annotations. Rung comments are the exception: all are written
        /// regardless of use.
        /// </summary>
        public static string getProjectConfigurationString(PlcModel model)
        {
            byte[] plcConfigBuffer = new byte[10000];
            List<XElement> macrosList = new();
            // The engine writes its "*SAVE" reply into the 10000-byte buffer. The trailing zero
            // bytes of the unused part are removed when the text is decoded into the PLCConfig
            // element.
            plcDllConfigCmdProcess(Encoding.ASCII.GetBytes("*" + "SAVE" + "\r"), plcConfigBuffer, 10000);
            //Add PLC configuration here first.
            var plcConfigXML = new XElement("PLCConfig", Encoding.ASCII.GetString(plcConfigBuffer)
                                            .Trim('\0'));
            XElement macrosXMLList;
            List<XElement> timers;
            List<XElement> counters;
            List<XElement> workBits;
            List<XElement> holdBits;
            List<XElement> alarms;
            List<XElement> analogOutputs;
            List<XElement> comparators;
            List<XElement> simulatedUnits;
            List<XElement> rungComments;

            // Macros are walked over the model's full count, while the other sections use fixed
            // bounds.
            for (var i = 0; i < model.plcMacros.Count; i++)
            {
                if (model.plcMacros[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    // Exactly six annotations, indices 0 to 5, are written for every used object.
                    // Each object's Annotations must therefore hold at least six entries.
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcMacros[i].Annotations[j].
                                                                AnnotationString));
                    }

                    // Trailing and leading NUL characters are trimmed from the macro text so they
                    // do not end up in the XML.
                    macrosList.Add(new XElement("Macro", new XAttribute("Index", i),
                                                new XElement("MacroString", model.plcMacros[i].
                                                                                  MacroString.Trim('\0')),
                                                new XElement("MacroAnnotations", annotationList)));
                }
            }
            //Add macros XML list.
            macrosXMLList = new XElement("Macros", macrosList);

            timers = new();

            // A fixed bound of 32 timers. model.plcTimers must hold at least that many or the
            // indexer throws.
            for (var i = 0; i < 32; i++)
            {
                if (model.plcTimers[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcTimers[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    timers.Add(new XElement("Timer", new XAttribute("Index", i),
                                                annotationList));
                }
            }



            counters = new();

            // The following sections use fixed bounds too: 16 counters, 64 work bits, and 16 each
            // of hold bits, alarms, analog outputs and comparators.
            for (var i = 0; i < 16; i++)
            {
                if (model.plcCounters[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcCounters[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    counters.Add(new XElement("Counter", new XAttribute("Index", i),
                                                annotationList));
                }
            }



            workBits = new();

            for (var i = 0; i < 64; i++)
            {
                if (model.plcWorkBits[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcWorkBits[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    workBits.Add(new XElement("WorkBit", new XAttribute("Index", i),
                                                annotationList));
                }
            }

            holdBits = new();

            for (var i = 0; i < 16; i++)
            {
                if (model.plcHoldBits[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcHoldBits[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    holdBits.Add(new XElement("HoldBit", new XAttribute("Index", i),
                                                annotationList));
                }
            }

            alarms = new();

            for (var i = 0; i < 16; i++)
            {
                if (model.plcAlarms[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcAlarms[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    alarms.Add(new XElement("Alarm", new XAttribute("Index", i),
                                                annotationList));
                }
            }


            analogOutputs = new();

            for (var i = 0; i < 16; i++)
            {
                if (model.plcAnalogOutputs[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcAnalogOutputs[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    analogOutputs.Add(new XElement("AnalogOutput", new XAttribute("Index", i),
                                                annotationList));
                }
            }


            comparators = new();

            for (var i = 0; i < 16; i++)
            {
                if (model.plcComparators[i].UseCount != 0)
                {
                    List<XElement> annotationList = new();
                    for (var j = 0; j < 6; j++)
                    {
                        annotationList.Add(new XElement("Annotation", new XAttribute("Index", j),
                                                            model.plcComparators[i].
                                                                Annotations[j].
                                                                AnnotationString));
                    }

                    comparators.Add(new XElement("Comparator", new XAttribute("Index", i),
                                                annotationList));
                }
            }

            simulatedUnits = new();

            // A unit is written only when it is in use. Inside it, only inputs and outputs that
            // are themselves in use are written, so a used unit can have empty DigitalInputs or
            // DigitalOutputs.
            foreach (var simUnit in model.simulatedUnits)
            {
                if (simUnit.UseCount != 0)
                {
                    List<XElement> digitalInputs = new();

                    // Twelve digital inputs are scanned per unit.
                    for (var j = 0; j < 12; j++)
                    {
                        if (simUnit.DigitalInputs[j].UseCount != 0)
                        {
                            List<XElement> annotationList = new();

                            for (var k = 0; k < 6; k++)
                            {
                                annotationList.Add(new XElement("Annotation", new XAttribute("Index", k),
                                                                    simUnit.DigitalInputs[j].
                                                                        Annotations[k].
                                                                        AnnotationString));
                            }

                            digitalInputs.Add(new XElement("DigitalInput", new XAttribute("Index", j),
                                                            annotationList));
                        }

                    }

                    List<XElement> digitalOutputs = new();

                    // Eight digital outputs are scanned per unit.
                    for (var j = 0; j < 8; j++)
                    {
                        if (simUnit.DigitalOutputs[j].UseCount != 0)
                        {
                            List<XElement> annotationList = new();

                            for (var k = 0; k < 6; k++)
                            {
                                annotationList.Add(new XElement("Annotation", new XAttribute("Index", k),
                                                                simUnit.DigitalOutputs[j].
                                                                    Annotations[k].
                                                                    AnnotationString));
                            }

                            digitalOutputs.Add(new XElement("DigitalOutput", new XAttribute("Index", j),
                                                            annotationList));
                        }
                    }

                    // The unit's Index attribute is its SlaveNum, which the loader matches it by.
                    simulatedUnits.Add(new XElement("SimulatedUnit", new XAttribute("Index", simUnit.SlaveNum),
                                                    new XElement("DigitalInputs", digitalInputs),
                                                    new XElement("DigitalOutputs", digitalOutputs)));
                }
            }

            rungComments = new();
            // All 252 rungs are written whether or not they have text. An unused rung gives an
            // empty RungComment element.
            for (var i = 0; i < 252; i ++)
            {
                rungComments.Add(new XElement("RungComment", new XAttribute("Index", i),
                                              model.plcRungs[i].RungComment));
            }

            // The loader finds sections by name with Element(), so the order of sections here is
            // not something it depends on.
            XElement fileRoot = new XElement("PLCProj",
                                             plcConfigXML, //Add PLC Configuration Configuration Commands
                                             macrosXMLList, //Add macros list
                                             new XElement("Timers", timers), //Add timers list
                                             new XElement("Counters", counters), //Add counters list
                                             new XElement("WorkBits", workBits), //Add workbits list
                                             new XElement("HoldBits", holdBits), //Add holdbits list
                                             new XElement("Alarms", alarms), //Add alarms list
                                             new XElement("AnalogOutputs", analogOutputs), //Add analog outputs list
                                             new XElement("Comparators", comparators), //Add comparators list
                                             new XElement("SimulatedUnits", simulatedUnits), //Add sim unit list
                                             new XElement("RungComments", rungComments));//Add rung comments

            // XElement.ToString produces indented XML without an XML declaration, which
            // XElement.Parse accepts on load.
            return fileRoot.ToString();
        }

        /*
         * Export a TREx device configuration file (.Cnfg).
         * filePath: string containing the file path and name of the cnfg file (eg: C://Path/To/File/Name.cnfg')
         */
        public static void exportTrexConfigFile(string filePath)
        {
            byte[] buffer = new byte[10000];
            // The same "*SAVE" reply used for PLCConfig becomes the raw content of the .Cnfg file.
            plcDllConfigCmdProcess(Encoding.ASCII.GetBytes("*" + "SAVE" + "\r"), buffer, 10000);

            //Create Directory for file.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                // Creates any missing folders on the path before the file is created.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            FileStream write = File.Create(filePath);
            // The string is only used to measure the reply. For example, a 300-byte reply followed
            // by zeros decodes to 300 characters once trailing NULs are trimmed. ASCII is one byte
            // per character, so exactly those 300 bytes of the buffer are written.
            var bufferString = Encoding.ASCII.GetString(buffer);
            bufferString = bufferString.TrimEnd('\0');
            write.Write(buffer, 0, bufferString.Length);
            write.Close();
        }

        /*
         * Export a TREx device Macro file (.Asm).
         * filePath: string containing the file path and name of the macro file (eg: C://Path/To/File/Name.asm')
         */
        public static void exportTrexMacroFile(PlcModel model, string filePath)
        {
            // Collects one text block per non-empty macro.
            List<string> macroList = new List<string>();

            //Delete existing file with same path and name if found.
            if (File.Exists(filePath))
            {
                // Removing the old file first means the append below writes a fresh file instead
                // of adding to old content.
                File.Delete(filePath);
            }

            // Macros 0 to 63 are written with one-based numbers, which importTrexMacroFile maps
            // back.
            for (int i=0; i < 64; i++)
            {
                //Macro string must not be empty, ignore macros without code.
                if (model.plcMacros[i].MacroString != "")
                {
                    // For example, macro index 4 with text "LD X1" becomes "<M:5>\r\nLD
                    // X1\r\n</>".
                    string macroString = string.Format("<M:{0}>\r\n{1}\r\n</>",
                                                      i+1,
                                                      model.plcMacros[i].MacroString);
                    macroList.Add(macroString);
                }
            }
            // Each block is written as its own line. If no macro has text, an empty file is still
            // created.
            File.AppendAllLines(filePath, macroList);

        }

        /*
         * Import a TREx device configuration file (.Cnfg).
         * filePath: string containing the file path and name of the cnfg file (eg: C://Path/To/File/Name.cnfg')
         */
        public static void importTrexConfigFile(string filePath)
        {
            //Read every single line of the file and add it to the array.
            string[] configLines = File.ReadAllLines(filePath);
            // The 100-byte reply buffer is reused for every command and its contents are never
            // read.
            byte[] responseBuffer = new byte[100];

            //Send every configuration command to the PLC DLL, one by one
            for (int i=0; i< configLines.Length; i++)
            {
                // Each line, including blank ones, is sent as a separate command ending in a
                // carriage return.
                plcDllConfigCmdProcess(Encoding.ASCII.GetBytes(configLines[i] + "\r"), responseBuffer, 100);
            }
        }

        /*
         * Import a TREx device Macrofile (.Asm).
         * filePath: string containing the file path and name of the macro file (eg: C://Path/To/File/Name.asm')
         */
        public static void importTrexMacroFile(PlcModel model, string filePath)
        {
            //All text from the macro file will be read and secuentially added to the following string.
            string macrosString = File.ReadAllText(filePath);
            // Holds the trimmed text of the macro currently being matched.
            string macroBufferString = "";

            //Use regex to match macro keyword '<M:X>MACRO_STRING</%'
            Regex regExp;

            // Looks for blocks numbered 1 to 64. Numbers outside that range in the file are
            // ignored.
            for (int i= 0; i < 64; i++)
            {
                // The lazy group stops at the first "</" after the tag. The ">" after the number
                // stops "<M:1>" from matching inside "<M:10>".
                regExp = new Regex(string.Format("<M:{0}>([\\s\\S]*?)<\\/", i+1));
                if (regExp.Match(macrosString).Success)
                {
                    // For example, "<M:3>\r\nLD X1\r\n</>" yields "LD X1", which is stored in
                    // plcMacros[2]. Macros with no block in the file keep their current text.
                    macroBufferString = regExp.Match(macrosString).Groups[1].Value.TrimStart().TrimEnd();
                    //Assign Macro value to corresponding model macro
                    model.plcMacros[i].MacroString = macroBufferString;
                }
            }
        }
    }

}
