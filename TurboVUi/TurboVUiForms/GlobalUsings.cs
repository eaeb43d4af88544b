// The pages use the Forms-side controls of ValneTia.XamarinFormsUI; most of them without a using.
global using ValneTia.XamarinFormsUI;
