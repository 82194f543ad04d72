namespace DevExpress { public class Placeholder {} }
