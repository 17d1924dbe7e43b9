00020010MasterValueClass00000000019300000193005DMode:Run;Instrument:Microphone;InstrumentParam:Front;Channel:Ch1;Signal:Level;Location:Bench1{
  "Clavis": {
    "Mode": "Run",
    "Instrument": "Microphone",
    "InstrumentParam": "Front",
    "Channel": "Ch1",
    "Signal": "Level",
    "Location": "Bench1"
  },
  "Unit": 13,
  "SingleValue": null,
  "Values": [
    0.5,
    0.75,
    0.6
  ],
  "TimeStamps": [
    0.0,
    0.5,
    1.0
  ],
  "LowerLimit": null,
  "UpperLimit": null,
  "Encoding": 0,
  "objectName": "MasterValueClass"
}00020010MasterValueClass00000000019A0000019A005DMode:Run;Instrument:Microphone;InstrumentParam:Front;Channel:Ch1;Signal:Speed;Location:Bench1{
  "Clavis": {
    "Mode": "Run",
    "Instrument": "Microphone",
    "InstrumentParam": "Front",
    "Channel": "Ch1",
    "Signal": "Speed",
    "Location": "Bench1"
  },
  "Unit": 9,
  "SingleValue": null,
  "Values": [
    1000.0,
    1500.0,
    2000.0
  ],
  "TimeStamps": [
    0.0,
    0.5,
    1.0
  ],
  "LowerLimit": null,
  "UpperLimit": null,
  "Encoding": 0,
  "objectName": "MasterValueClass"
}00020009EndOfTest000000000050000000500000{
  "Info": "end of measurement",
  "Encoding": 0,
  "objectName": "EndOfTest"
}00020010MasterValueClass00000000019200000192005DMode:Run;Instrument:Microphone;InstrumentParam:Front;Channel:Ch1;Signal:Level;Location:Bench1{
  "Clavis": {
    "Mode": "Run",
    "Instrument": "Microphone",
    "InstrumentParam": "Front",
    "Channel": "Ch1",
    "Signal": "Level",
    "Location": "Bench1"
  },
  "Unit": 13,
  "SingleValue": null,
  "Values": [
    0.4,
    0.9,
    0.7
  ],
  "TimeStamps": [
    0.0,
    0.5,
    1.0
  ],
  "LowerLimit": null,
  "UpperLimit": null,
  "Encoding": 0,
  "objectName": "MasterValueClass"
}00020010MasterValueClass00000000019A0000019A005DMode:Run;Instrument:Microphone;InstrumentParam:Front;Channel:Ch1;Signal:Speed;Location:Bench1{
  "Clavis": {
    "Mode": "Run",
    "Instrument": "Microphone",
    "InstrumentParam": "Front",
    "Channel": "Ch1",
    "Signal": "Speed",
    "Location": "Bench1"
  },
  "Unit": 9,
  "SingleValue": null,
  "Values": [
    1100.0,
    1600.0,
    2100.0
  ],
  "TimeStamps": [
    0.0,
    0.5,
    1.0
  ],
  "LowerLimit": null,
  "UpperLimit": null,
  "Encoding": 0,
  "objectName": "MasterValueClass"
}