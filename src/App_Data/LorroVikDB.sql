-- LorroVikDB: the Rice Mill Management database (SQL Server).
-- Batches are split by GO lines.

CREATE TABLE UserMaster (
    UserId INT IDENTITY(1,1) PRIMARY KEY,
    UserName NVARCHAR(50) NOT NULL,
    Password NVARCHAR(100) NOT NULL,
    FullName NVARCHAR(100),
    UserRole NVARCHAR(20),
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE SystemConfig (
    ConfigId INT IDENTITY(1,1) PRIMARY KEY,
    ConfigKey NVARCHAR(100) NOT NULL,
    ConfigValue NVARCHAR(500)
)
GO

CREATE TABLE ProductMaster (
    ProductId INT IDENTITY(1,1) PRIMARY KEY,
    ProductName NVARCHAR(100) NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE VarietyMaster (
    VarietyId INT IDENTITY(1,1) PRIMARY KEY,
    ProductId INT,
    VarietyName NVARCHAR(100),
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE BrokerMaster (
    BrokerId INT IDENTITY(1,1) PRIMARY KEY,
    BrokerName NVARCHAR(100),
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE GodownMaster (
    GodownId INT IDENTITY(1,1) PRIMARY KEY,
    GodownName NVARCHAR(100),
    GodownType NVARCHAR(50),
    Address NVARCHAR(250),
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE PartyMaster (
    PartyId INT IDENTITY(1,1) PRIMARY KEY,
    PartyName NVARCHAR(150) NOT NULL,
    PartyType NVARCHAR(20),
    Narration NVARCHAR(250)
)
GO

CREATE TABLE PartyTransaction (
    TransactionId INT IDENTITY(1,1) PRIMARY KEY,
    TransactionDate DATETIME,
    PartyId INT,
    TransactionType NVARCHAR(20),
    Amount DECIMAL(18,2),
    PaymentMode NVARCHAR(50),
    Remarks NVARCHAR(500),
    IsModified BIT NOT NULL DEFAULT 0,
    ModifiedDate DATETIME,
    PrintCount INT NOT NULL DEFAULT 0,
    LastPrintedDate DATETIME,
    IsHidden BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE PurchaseEntry (
    EntryId INT IDENTITY(1,1) PRIMARY KEY,
    EntryDate DATETIME,
    PartyId INT,
    BrokerId INT,
    RTSNo NVARCHAR(50),
    VehicleNo NVARCHAR(50),
    GodownId INT,
    TotalBags INT,
    JootBags INT,
    PlasticBags INT,
    BardanaKg DECIMAL(18,2),
    DharmkataDeduction DECIMAL(18,2),
    GrossAmount DECIMAL(18,2),
    NetAmount DECIMAL(18,2),
    HamaliRate DECIMAL(18,2),
    HamaliAmount DECIMAL(18,2),
    Brokerage DECIMAL(18,2),
    BrokerageAmount DECIMAL(18,2),
    DharmkataAmount DECIMAL(18,2),
    AdvancePayment DECIMAL(18,2),
    FinalAmount DECIMAL(18,2),
    Note NVARCHAR(500),
    GrossWeight DECIMAL(18,2),
    NetWeight DECIMAL(18,2),
    PartyType NVARCHAR(20),
    BardanaStatus NVARCHAR(20),
    BuyJootQty INT,
    BuyJootRate DECIMAL(18,2),
    BuyPlasticQty INT,
    BuyPlasticRate DECIMAL(18,2),
    BuyBagsTotalAmt DECIMAL(18,2),
    DiscountPercent DECIMAL(18,2),
    DiscountAmount DECIMAL(18,2),
    Moisture DECIMAL(18,2),
    MoistureAmount DECIMAL(18,2),
    IsHidden BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE PurchaseDetails (
    DetailId INT IDENTITY(1,1) PRIMARY KEY,
    EntryId INT,
    ProductId INT,
    VarietyId INT,
    Product NVARCHAR(100),
    Variety NVARCHAR(100),
    NoOfBags INT,
    Weight DECIMAL(18,2),
    Rate DECIMAL(18,2),
    TotalAmount DECIMAL(18,2),
    BrokerId INT
)
GO

CREATE TABLE SaleEntry (
    EntryId INT IDENTITY(1,1) PRIMARY KEY,
    EntryDate DATETIME,
    PartyId INT,
    BrokerId INT,
    RTSNo NVARCHAR(50),
    VehicleNo NVARCHAR(50),
    GodownId INT,
    TotalBags INT,
    JootBags INT,
    PlasticBags INT,
    BardanaKg DECIMAL(18,2),
    DharmkataDeduction DECIMAL(18,2),
    DharmkataKg DECIMAL(18,2),
    GrossAmount DECIMAL(18,2),
    NetAmount DECIMAL(18,2),
    HamaliRate DECIMAL(18,2),
    HamaliAmount DECIMAL(18,2),
    Brokerage DECIMAL(18,2),
    BrokerageAmount DECIMAL(18,2),
    DharmkataAmount DECIMAL(18,2),
    AdvancePayment DECIMAL(18,2),
    FinalAmount DECIMAL(18,2),
    Note NVARCHAR(500),
    GrossWeight DECIMAL(18,2),
    NetWeight DECIMAL(18,2),
    PartyType NVARCHAR(20),
    BardanaStatus NVARCHAR(20),
    BuyJootQty INT,
    BuyJootRate DECIMAL(18,2),
    BuyPlasticQty INT,
    BuyPlasticRate DECIMAL(18,2),
    BuyBagsTotalAmt DECIMAL(18,2),
    DiscountPercent DECIMAL(18,2),
    DiscountAmount DECIMAL(18,2),
    MoisturePercent DECIMAL(18,2),
    MoistureAmount DECIMAL(18,2),
    IsHidden BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE SaleDetails (
    DetailId INT IDENTITY(1,1) PRIMARY KEY,
    EntryId INT,
    ProductId INT,
    VarietyId INT,
    NoOfBags INT,
    Weight DECIMAL(18,2),
    Rate DECIMAL(18,2),
    TotalAmount DECIMAL(18,2)
)
GO

CREATE TABLE StockMaster (
    StockId INT IDENTITY(1,1) PRIMARY KEY,
    ProductId INT,
    VarietyId INT,
    GodownId INT,
    TotalBags INT,
    TotalWeight DECIMAL(18,2),
    MinStockLimit DECIMAL(18,2) DEFAULT 0
)
GO

CREATE TABLE StockShift (
    ShiftId INT IDENTITY(1,1) PRIMARY KEY,
    ShiftDate DATETIME,
    ProductId INT,
    VarietyId INT,
    FromGodownId INT,
    ToGodownId INT,
    ShiftBags INT,
    ShiftWeight DECIMAL(18,2),
    Remarks NVARCHAR(500)
)
GO

CREATE TABLE BagStock (
    BagStockId INT IDENTITY(1,1) PRIMARY KEY,
    RefType NVARCHAR(20),
    RefId INT,
    GodownId INT,
    JootIn INT,
    PlasticIn INT,
    Remarks NVARCHAR(250)
)
GO

CREATE TABLE TradingDeal (
    DealId INT IDENTITY(1,1) PRIMARY KEY,
    DealDate DATETIME,
    PartyId INT,
    BrokerId INT,
    ProductId INT,
    VarietyId INT,
    PartyType NVARCHAR(20),
    GrossWeight DECIMAL(18,2),
    NetWeight DECIMAL(18,2),
    TotalBags INT,
    Rate DECIMAL(18,2),
    MoisturePercent DECIMAL(18,2),
    AdvanceAmount DECIMAL(18,2),
    ReceiveType NVARCHAR(50),
    DealStatus NVARCHAR(20),
    ExpectedFinalDate DATETIME,
    FinalDealDate DATETIME,
    Remarks NVARCHAR(500),
    CreatedDate DATETIME DEFAULT GETDATE()
)
GO

INSERT INTO UserMaster (UserName, Password, FullName, UserRole, IsActive)
VALUES ('admin', 'admin123', 'Mill Administrator', 'ADMIN', 1)
GO
