// The app keeps its state in statics (DbFunctions connections, SurveysInfo, Publications, User): tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
